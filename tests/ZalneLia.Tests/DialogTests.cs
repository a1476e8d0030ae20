/*
 * Drives the add-in's dialogs end to end on a fresh ExcelApp. Each test resets the shared
 * environment, then opens one dialog through Dialogs.Answer. A callback fills or clicks the form's
 * controls, found by private field name through reflection, and returns a DialogResult or null.
 * The test then checks the texts Dialogs.Answer returns, the values in Properties.Settings.Default
 * and the files written under TestEnvironment.AppData.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ZalneLia.Tests
{
    /// <summary>
    /// The ribbon's dialogs run through ExcelApp: Modify, Settings, Enter key, Register, About.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Waits for background work before Reset, so nothing left running by an earlier test
        /// writes into the freshly reset state. Each test also gets its own Excel Application.
        /// </summary>
        static ExcelApp Start()
        {
            TestEnvironment.WaitForBackground();
            TestEnvironment.Reset();
            return new ExcelApp(new Microsoft.Office.Interop.Excel.Application());
        }

        /// <summary>
        /// The name must match the form's private field exactly. For an unknown name GetField
        /// returns null, and the call then fails with a NullReferenceException rather than an
        /// assertion.
        /// </summary>
        static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Set(Form form, string name, string text)
        {
            Get<Control>(form, name).Text = text;
        }

        /// <summary>
        /// Clicks after the helper's timer tick returns, so that a message box or dialog the click opens is answered too.
        /// </summary>
        static void Click(Form form, string button)
        {
            form.BeginInvoke((Action)Get<Button>(form, button).PerformClick);
        }

        static string AppSettingsFile()
        {
            // The licence file is stored encrypted; once decrypted it holds "Name:Value" lines
            // ending in \n, for example "CompanyName:Free\nLicenseType:Bronze\nKey:...\n".
            return Helper.Decrypt(File.ReadAllText(Path.Combine(TestEnvironment.AppData, "Andresettings.txt")));
        }

        [Fact]
        public void ModifyOpensTheTemplateAndDeleteKeepsItsFile()
        {
            ExcelApp app = Start();
            // Starts at -1, so the final assert on 0 shows that ChangeRebQuery fired with an
            // element that has no children left.
            int shortcuts = -1;
            app.ChangeReb += list => { };
            app.ChangeRebBuy += type => { };
            app.ChangeRebQuery += el => shortcuts = el.Elements().Count();
            var set = Properties.Settings.Default;
            string view = Path.Combine(set.SharedFolder, "Sales.xml");
            File.WriteAllText(view, "<Data><DataSet Name=\"Sales\" IsText=\"True\"><Query>select Name, City from Members</Query>"
                + "<StoredProcedure Name=\"\" /><DataSource></DataSource><DataFields><Name Name=\"Name\">System.String</Name>"
                + "<City Name=\"City\">System.String</City></DataFields></DataSet></Data>");
            string template = Path.Combine(set.PrivateFolder, "Sales_Q1.lre");
            File.WriteAllText(template, "<SavedReport><Fileds><Filed Name=\"Name\" Value=\"True\" /></Fileds><Parameters /><GroupBy /></SavedReport>");
            app.UpdateRebonQuery("Sales", "Q1", "select Name from Members", view);

            ShowReport opened = null;
            bool started = false, done = false;
            var seen = Dialogs.Answer(app.ModifyTempShortCuts, form =>
            {
                if (form is ShowReport)
                {
                    // Its timer selects the template once, after the form shows.
                    opened = (ShowReport)form;
                    // Cancels only once timer1 has stopped, so cmbReport already holds the
                    // template's selection when opened is inspected.
                    return Get<Timer>(form, "timer1").Enabled ? (DialogResult?)null : DialogResult.Cancel;
                }
                if (!started)
                {
                    started = true;
                    var list = Get<ListView>(form, "lstShortCuts");
                    // Queued so the clicks run on the form's thread in this order. The first
                    // Delete has nothing selected and yields the single "Error: Select a template"
                    // text. Modify opens ShowReport for Sales/Q1. The second Delete removes the
                    // only shortcut, which sets done, and a later callback then answers OK.
                    form.BeginInvoke((Action)(() =>
                    {
                        Get<Button>(form, "btnDelete").PerformClick();
                        list.Items[0].Selected = true;
                        Get<Button>(form, "btnModify").PerformClick();
                        list.Items[0].Selected = true;
                        Get<Button>(form, "btnDelete").PerformClick();
                        done = list.Items.Count == 0;
                    }));
                }
                return done ? DialogResult.OK : (DialogResult?)null;
            });

            Assert.Equal(new[] { "Error: Select a template" }, seen);
            Assert.Equal("Sales", opened.Text);
            Assert.Equal("Q1", Get<ComboBox>(opened, "cmbReport").SelectedItem);
            Assert.Equal(0, shortcuts);
            string saved = File.ReadAllText(Path.Combine(TestEnvironment.AppData, "Zalnelia_UserSettings.xml"));
            Assert.DoesNotContain("TempShortCut ", saved);
            // Deleting the shortcut drops it from the user settings but leaves its .lre template
            // file on disk.
            Assert.True(File.Exists(template));
        }

        [Fact]
        public void SettingsAreSavedAndReadBackAndCancelKeepsThem()
        {
            ExcelApp app = Start();
            var set = Properties.Settings.Default;
            string server = set.ServerName, shared = TestEnvironment.NewFolder("shared2");
            Dialogs.Answer(app.MySettings, form =>
            {
                Set(form, "txtServerName", "elsewhere");
                return DialogResult.Cancel;
            });
            // Cancel must leave the in-memory setting unchanged and write no settings file.
            Assert.Equal(server, set.ServerName);
            Assert.False(File.Exists(Path.Combine(TestEnvironment.AppData, "settings.txt")));

            bool clicked = false;
            Dialogs.Answer(app.MySettings, form =>
            {
                // The guard keeps the edits and the Save click to one run, even if the callback is
                // called again while the form stays open.
                if (!clicked)
                {
                    clicked = true;
                    Set(form, "txtSharedFolder", shared);
                    Set(form, "txtConString", "Data Source=x;a:b");
                    Get<NumericUpDown>(form, "numViewType").Value = 2;
                    Click(form, "btnSave");
                }
                return null;
            });
            // Reset drops the in-memory values, so the asserts below pass only if LoadSettings
            // reads them back from the saved file. The ServerName assert shows that fields left
            // untouched keep their old value.
            set.Reset();
            Helper.LoadSettings();
            File.Delete(Path.Combine(TestEnvironment.AppData, "settings.txt"));

            Assert.Equal(server, set.ServerName);
            Assert.Equal(shared, set.SharedFolder);
            Assert.Equal("Data Source=x;a:b", set.ConString);
            Assert.Equal(2, set.ViewType);
        }

        [Fact]
        public void EnterKeyKeepsTheKeyAndTheLicenceAndRefusesAnEmptyKey()
        {
            ExcelApp app = Start();
            int step = 0;
            var seen = Dialogs.Answer(app.EnterKey, form =>
            {
                step++;
                // Step 1 submits a blank key and must give only the "Enter the license key" error.
                // Step 2 submits a well-formed key, which is stored with the Free company name and
                // Bronze licence.
                if (step == 1) { Set(form, "txtKey", " "); Click(form, "button1"); }
                if (step == 2) { Set(form, "txtKey", "ABCDE-12345-ABCDE-12345-ABCDE"); Click(form, "button1"); }
                return null;
            });

            Assert.Equal(new[] { "Error: Enter the license key" }, seen);
            Assert.Equal("CompanyName:Free\nLicenseType:Bronze\nKey:ABCDE-12345-ABCDE-12345-ABCDE\n", AppSettingsFile());
            Assert.Equal("Bronze", Properties.Settings.Default.LicenseType);
            Assert.Equal(LicenseType.Bronze, app.LicenseType());
        }

        [Fact]
        public void RegisterNeedsNameAndEmailAndKeepsTheLicence()
        {
            ExcelApp app = Start();
            int step = 0;
            var seen = Dialogs.Answer(app.Register, form =>
            {
                step++;
                // Name without e-mail gives the single e-mail error. Once both are set, the
                // company name is saved, while the placeholder key and Bronze licence stay as they
                // were.
                if (step == 1) { Set(form, "txtName", "Anna Holm"); Click(form, "button1"); }
                if (step == 2) { Set(form, "txtEmail", "anna@example.com"); Click(form, "button1"); }
                return null;
            });

            Assert.Equal(new[] { "Error: Enter your e-mail" }, seen);
            Assert.Equal("CompanyName:Anna Holm\nLicenseType:Bronze\nKey:XXXXX-XXXXX-XXXXX-XXXXX-XXXXX\n", AppSettingsFile());
            Assert.Equal("Anna Holm", Properties.Settings.Default.CompanyName);
        }

        [Fact]
        public void AboutShowsVersionCompanyAndLicence()
        {
            ExcelApp app = Start();
            string product = null, company = null;
            Dialogs.Answer(app.ShowHelp, form =>
            {
                product = Get<Label>(form, "lblProduct").Text;
                company = Get<Label>(form, "lblCompany").Text;
                return DialogResult.OK;
            });

            // Two spaces separate the product name from "Version", and the version comes from the
            // ExcelApp assembly itself.
            Assert.Equal("ZalneLia  Version " + typeof(ExcelApp).Assembly.GetName().Version, product);
            Assert.Equal("Licensed to: Free  License: Bronze", company);
        }
    }
}
