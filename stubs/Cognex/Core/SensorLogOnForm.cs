// Stand-in for the vision library: the sensor logon form (user, password, remember; Log On and Log Off).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cognex.InSight.Controls.Authorization
{
    /// <summary>
    /// Asks for a sensor user and password. Log On raises OnLogOn and Log Off raises OnLogOff; the
    /// handlers close the form by setting DialogResult. Cancel closes it without either.
    /// </summary>
    public class SensorLogOnForm : Form
    {
        private readonly TextBox userBox = new TextBox { Name = "user", Location = new Point(100, 15), Width = 180 };
        private readonly TextBox passwordBox = new TextBox { Name = "password", Location = new Point(100, 45), Width = 180, UseSystemPasswordChar = true };
        private readonly CheckBox rememberBox = new CheckBox { Text = "Remember password", Location = new Point(100, 75), Width = 180 };

        public SensorLogOnForm()
        {
            var logOn = new Button { Text = "Log On", Location = new Point(20, 108), Width = 80 };
            var logOff = new Button { Text = "Log Off", Location = new Point(110, 108), Width = 80 };
            var cancel = new Button { Text = "Cancel", Location = new Point(200, 108), Width = 80, DialogResult = DialogResult.Cancel };
            logOn.Click += (s, e) => OnLogOn?.Invoke();
            logOff.Click += (s, e) => OnLogOff?.Invoke();
            DialogForm.Build(this, "Log On", new Size(300, 145), cancel,
                new Label { Text = "User:", Location = new Point(15, 18), Width = 80 }, userBox,
                new Label { Text = "Password:", Location = new Point(15, 48), Width = 80 }, passwordBox,
                rememberBox, logOn, logOff, cancel);
            AcceptButton = logOn;
        }

        public event Action OnLogOn;

        public event Action OnLogOff;

        public string UserName => userBox.Text;

        public string Password => passwordBox.Text;

        public bool RememberPassword => rememberBox.Checked;
    }
}
