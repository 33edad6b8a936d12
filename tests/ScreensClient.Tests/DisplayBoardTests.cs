using System.Data;
using System.Linq;
using evdaro.Communication;
using evdaroCommunication.Tests;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;
using Xunit;

namespace ScreensClient.Tests
{
    public class DisplayBoardTests
    {
        /// <summary>
        /// The display board as App builds it: its port from the settings, here opened on a
        /// pseudo-terminal by the control's Open button.
        /// </summary>
        static DisplayBoard Board(Client client, PseudoTerminal pty)
        {
            client.Settings.DisplayBoardPort.SerialSettings.AutoReconnect = false;
            Communication port = new Communication(client.Invoker, client.Settings.DisplayBoardPort);
            DisplayBoard board = new DisplayBoard(client.ScreenClient, port, client.Settings);
            board.OpenPort(pty.SlaveName, 9600);
            Wait.Until(() => port.ConnectionState == enumConnectionState.Connected);
            return board;
        }

        static string Properties(Client client, int count)
        {
            return string.Join("|", Enumerable.Range(0, count).Select(i => client.Next<SetPropertyPacket>()).Select(p => p.LayoutName + " " + p.ElementName + "=" + p.Value));
        }

        [Fact]
        public void BoardLineBecomesLiveValuesAndTheAthleteIsSentOncePerNumber()
        {
            using (PseudoTerminal pty = new PseudoTerminal())
            using (Client client = new Client())
            {
                client.Connect();
                Assert.Equal("LayoutsOnDisk", client.Next<string>());
                DisplayBoard board = Board(client, pty);
                board.LiveLayout = "Live.xaml";
                board.StartlistEntries.Add(new StartlistEntry { Bib = "7", Firstname = "Anna", Lastname = "Berg", LeftCaption = "BERG", RightCaption = "Anna", Club = "IK Nord", Nation = "SWE" });

                // Number in columns 0-2, running time in 8-19, rank in 20-21.
                pty.Write("  7       " + "0:12.3".PadLeft(10) + "03\r");
                Assert.Equal("LV_raceId StartNumber=7|LV_raceId CurrentTime=      0:12.3|LV_raceId GridColumn6=03|LV_raceId Athletename=Anna Berg"
                    + "|LV_raceId LeftCaption=BERG|LV_raceId RightCaption=Anna|LV_raceId Club=IK Nord|LV_raceId Country=SWE", Properties(client, 8));
                pty.Write("  7       " + "0:13.1".PadLeft(10) + "02\r");
                // An unknown number blanks the athlete; lines starting with A-L are not live.
                pty.Write("B Status line                \r");
                pty.Write(" 12       " + "0:01.0".PadLeft(10) + "  \r");
                Assert.Equal("LV_raceId StartNumber=7|LV_raceId CurrentTime=      0:13.1|LV_raceId GridColumn6=02"
                    + "|LV_raceId StartNumber=12|LV_raceId CurrentTime=      0:01.0|LV_raceId GridColumn6=  |LV_raceId Athletename="
                    + "|LV_raceId LeftCaption=|LV_raceId RightCaption=|LV_raceId Club=|LV_raceId Country=", Properties(client, 11));
                board.ClosePort();
            }
        }

        static string ResultLine(int bib, string time)
        {
            return " " + bib.ToString("0000") + "     " + time.PadLeft(13) + " SAVE_RESULTLIST;SENDE_STARTLISTE\r";
        }

        [Fact]
        public void ResultLinesAreRankedWithTiesAndSentAsTheResultList()
        {
            using (PseudoTerminal pty = new PseudoTerminal())
            using (Client client = new Client(s => s.RequestLayoutInformationFromServer = false))
            {
                client.Connect();
                DisplayBoard board = Board(client, pty);
                board.ResultlistCaption = "Men";
                board.StartlistEntries.Add(new StartlistEntry { Bib = "3", LeftCaption = "BERG", Nation = "SWE" });

                pty.Write(ResultLine(12, "12.345"));
                pty.Write(ResultLine(3, "12.345"));
                pty.Write(ResultLine(7, "10.5"));
                Properties(client, 4);
                Assert.Equal("RT_raceId Caption=Men", Properties(client, 1));
                SetPropertyPacket list = client.Next<SetPropertyPacket>();
                Assert.Equal("List Data", list.ElementName + " " + list.PropertyName);
                DataTable table = ((ListData)list.Value).Table;
                Assert.Equal(new[] { "1 7 10.500 True", "2 3 12.345 False", "2 12 12.345 False" },
                    table.Rows.Cast<DataRow>().Select(r => r["GridColumn6"] + " " + r["StartNumber"] + " " + r["Time"] + " " + r["Selected"]));
                Assert.Equal(new object[] { 0, 1, 2 }, table.Rows.Cast<DataRow>().Select(r => r["Index"]));
                Assert.Equal("BERG SWE", table.Rows[1]["LeftCaption"] + " " + table.Rows[1]["Country"]);

                // The same number again only takes its new time.
                pty.Write(ResultLine(12, "9.9999"));
                Properties(client, 1);
                table = ((ListData)client.Next<SetPropertyPacket>().Value).Table;
                Assert.Equal(new[] { "12 1", "7 2", "3 3" }, table.Rows.Cast<DataRow>().Select(r => r["StartNumber"] + " " + r["GridColumn6"]));
                Assert.Equal(3, board.ResultlistEntries.Count);
                Assert.Equal(0, new ResultlistSorter().Compare(new ResultlistEntry { Bib = "5", Result = "1.0" }, new ResultlistEntry { Bib = "5", Result = "1.0" }));

                // In the 2019 mode only SENDE_STARTZEITEN marks a result line.
                client.Settings.LivetimingModeCompetition2019 = true;
                pty.Write(ResultLine(4, "8.0"));
                Assert.Equal(" StartNumber=0", Properties(client, 1));
                board.ClosePort();
            }
        }

        [Fact]
        public void ShowButtonsLoadAndShowTheirLayoutsWithTheLists()
        {
            using (PseudoTerminal pty = new PseudoTerminal())
            using (Client client = new Client(s => s.RequestLayoutInformationFromServer = false))
            {
                client.Connect();
                DisplayBoard board = Board(client, pty);
                board.StartlistLayout = "Start.xaml";
                board.StartlistCaption = "Heat 1";
                board.StartlistEntries.Add(new StartlistEntry { Bib = "007", Firstname = "Anna", Lastname = "Berg" });
                board.ShowStartlist();
                Assert.Equal("Load ST_raceId Start.xaml", client.Next<string>());
                Assert.Equal("ST_raceId Caption=Heat 1", Properties(client, 1));
                DataRow row = ((ListData)client.Next<SetPropertyPacket>().Value).Table.Rows[0];
                Assert.Equal("0 7 Anna Berg", row["Index"] + " " + row["StartNumber"] + " " + row["Athletename"]);
                Assert.Equal("Show ST_raceId", client.Next<string>());

                board.ResultlistLayout = "Results.xaml";
                board.ShowResultlist();
                Assert.Equal("Load RT_raceId Results.xaml", client.Next<string>());
                Properties(client, 2);
                Assert.Equal("Show RT_raceId", client.Next<string>());

                board.FreetextLayout = "Text.xaml";
                board.Freetext = "Break";
                board.ShowFreetext();
                Assert.Equal("Load FT_raceId Text.xaml", client.Next<string>());
                Assert.Equal("FT_raceId Text=Break", Properties(client, 1));
                Assert.Equal("Show FT_raceId", client.Next<string>());
                board.ClosePort();
            }
        }
    }
}
