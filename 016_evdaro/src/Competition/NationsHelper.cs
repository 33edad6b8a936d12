/*
 * Converts three-letter nation codes from the IOC form to the ISO 3166 alpha-3 form, using a fixed
 * table built once by the static constructor. The table is keyed by ISO code, with the IOC code as
 * the value, and holds only nations whose two codes differ. The IOC-to-ISO direction therefore has
 * to scan the values instead of doing a key lookup, and unknown codes pass through unchanged.
 */
using System.Collections.Generic;

namespace evdaro.Competition
{
    public class NationsHelper
    {
        /// <summary>
        /// Keyed by ISO code, with the IOC code as the value; it is filled once in the static
        /// constructor and only read afterwards. Both the keys and the values are unique, so a
        /// reverse lookup matches at most one entry.
        /// </summary>
        private static Dictionary<string, string>  _isoToIocMapping;
        static NationsHelper()
        {
            // Add throws on a repeated key, so a duplicate ISO code in this table would make the
            // type initializer fail, and every later use of NationsHelper would then throw
            // TypeInitializationException.
            _isoToIocMapping = new Dictionary<string, string>();
            _isoToIocMapping.Add("DZA","ALG");
            _isoToIocMapping.Add("ASM","ASA");
            _isoToIocMapping.Add("AGO","ANG");
            _isoToIocMapping.Add("ATG","ANT");
            _isoToIocMapping.Add("ABW","ARU");
            _isoToIocMapping.Add("BHS","BAH");
            // "BRN" is a value here and also appears as a key further down, so FromIocToIso("BRN")
            // returns "BHR", not "BRN"; the direction of each lookup matters for overlapping
            // codes.
            _isoToIocMapping.Add("BHR","BRN");
            _isoToIocMapping.Add("BGD","BAN");
            _isoToIocMapping.Add("BRB","BAR");
            _isoToIocMapping.Add("BLZ","BIZ");
            _isoToIocMapping.Add("BMU","BER");
            _isoToIocMapping.Add("BTN","BHU");
            _isoToIocMapping.Add("BWA","BOT");
            _isoToIocMapping.Add("VGB","IVB");
            _isoToIocMapping.Add("BRN","BRU");
            _isoToIocMapping.Add("BGR","BUL");
            _isoToIocMapping.Add("BFA","BUR");
            _isoToIocMapping.Add("KHM","CAM");
            _isoToIocMapping.Add("CYM","CAY");
            _isoToIocMapping.Add("TCD","CHA");
            _isoToIocMapping.Add("CHL","CHI");
            _isoToIocMapping.Add("COG","CGO");
            _isoToIocMapping.Add("CRI","CRC");
            _isoToIocMapping.Add("HRV","CRO");
            _isoToIocMapping.Add("DNK","DEN");
            _isoToIocMapping.Add("SLV","ESA");
            _isoToIocMapping.Add("GNQ","GEQ");
            _isoToIocMapping.Add("FJI","FIJ");
            _isoToIocMapping.Add("GMB","GAM");
            _isoToIocMapping.Add("DEU","GER");
            _isoToIocMapping.Add("GRC","GRE");
            _isoToIocMapping.Add("GRD","GRN");
            _isoToIocMapping.Add("GTM","GUA");
            _isoToIocMapping.Add("GIN","GUI");
            _isoToIocMapping.Add("GNB","GBS");
            _isoToIocMapping.Add("HTI","HAI");
            _isoToIocMapping.Add("HND","HON");
            _isoToIocMapping.Add("IDN","INA");
            _isoToIocMapping.Add("IRN","IRI");
            _isoToIocMapping.Add("KWT","KUW");
            _isoToIocMapping.Add("LVA","LAT");
            _isoToIocMapping.Add("LBN","LIB");
            _isoToIocMapping.Add("LSO","LES");
            _isoToIocMapping.Add("LBY","LBA");
            _isoToIocMapping.Add("MDG","MAD");
            _isoToIocMapping.Add("MWI","MAW");
            _isoToIocMapping.Add("MYS","MAS");
            _isoToIocMapping.Add("MRT","MTN");
            _isoToIocMapping.Add("MUS","MRI");
            _isoToIocMapping.Add("MCO","MON");
            _isoToIocMapping.Add("MNG","MGL");
            _isoToIocMapping.Add("MMR","MYA");
            _isoToIocMapping.Add("NPL","NEP");
            _isoToIocMapping.Add("NLD","NED");
            _isoToIocMapping.Add("NIC","NCA");
            _isoToIocMapping.Add("NER","NIG");
            _isoToIocMapping.Add("NGA","NGR");
            _isoToIocMapping.Add("OMN","OMA");
            _isoToIocMapping.Add("PSE","PLE");
            _isoToIocMapping.Add("PRY","PAR");
            _isoToIocMapping.Add("PHL","PHI");
            _isoToIocMapping.Add("PRT","POR");
            _isoToIocMapping.Add("PRI","PUR");
            _isoToIocMapping.Add("KNA","SKN");
            _isoToIocMapping.Add("VCT","VIN");
            _isoToIocMapping.Add("WSM","SAM");
            _isoToIocMapping.Add("SAU","KSA");
            _isoToIocMapping.Add("SYC","SEY");
            _isoToIocMapping.Add("SGP","SIN");
            _isoToIocMapping.Add("SVN","SLO");
            _isoToIocMapping.Add("SLB","SOL");
            _isoToIocMapping.Add("ZAF","RSA");
            _isoToIocMapping.Add("LKA","SRI");
            _isoToIocMapping.Add("SDN","SUD");
            _isoToIocMapping.Add("CHE","SUI");
            _isoToIocMapping.Add("TWN","TPE");
            _isoToIocMapping.Add("TZA","TAN");
            _isoToIocMapping.Add("TGO","TOG");
            _isoToIocMapping.Add("TON","TGA");
            _isoToIocMapping.Add("TTO","TRI");
            _isoToIocMapping.Add("ARE","UAE");
            _isoToIocMapping.Add("VIR","ISV");
            _isoToIocMapping.Add("URY","URU");
            _isoToIocMapping.Add("VUT","VAN");
            _isoToIocMapping.Add("VNM","VIE");
            _isoToIocMapping.Add("ZMB","ZAM");
            _isoToIocMapping.Add("ZWE","ZIM");
        }
        /// <summary>
        /// Returns the ISO code for an IOC code, e.g. "GER" gives "DEU" and "sui" gives "CHE",
        /// because matching ignores case. A code that is absent from the values, such as one shared
        /// by both systems, is returned as given, and null returns null since no value equals it.
        /// </summary>
        public static string FromIocToIso(string iocNation)
        {
            foreach (var  item in _isoToIocMapping)
            {
                // Case-insensitive comparison under the current culture, so the input's case does
                // not have to match the stored upper-case codes.
                if (  item.Value.Equals(iocNation, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return item.Key;
                }
            }
            return iocNation;
        }
    }


}
