/*
 * Read-only dialog lists the ADO.NET provider factories registered on the machine in a grid,
 * filled when the form loads; Escape closes it.
 */
using System;
using System.Windows.Forms;

using System.Data.Common;

using evdaro.Assorted;

namespace evdaro.Database
{
    public partial class DatabaseProviders : Form
    {
        public DatabaseProviders()
        {
            InitializeComponent();
        }

        private void DatabaseProviders_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)	this.Close();
        }

        private void DatabaseProviders_Load(object sender, EventArgs e)
        {
            try
            {
                dataGridView1.DataSource = DbProviderFactories.GetFactoryClasses();
            }
            catch (Exception ex)
            {
                // When the list cannot be read, the form closes and a message box shows the
                // exception text.
                this.Close();
                MessageBox.Show("The installes data-providers cannot be retieved:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
