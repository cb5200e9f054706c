using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Configuration.Install;
using System.IO;


namespace WpfCClient.Install
{
    [RunInstaller(true)]
    public class InstallerCustomActions: Installer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public InstallerCustomActions()
        {
            InitializeComponent();
        }

        //Override Install to perform actions after the main msi installation
        public override void Install(IDictionary stateSaver)
        {
            // Retrieve the parameters from the command line.
            CustomParameters customParameters = new CustomParameters(Context);
            // Save them to the state saver dictionary of this installer.
            SaveCustomParametersInStateSaverDictionary(stateSaver, customParameters);

            if (customParameters.MyCustomParameter == "1")
            {
                string installDir = Path.GetDirectoryName(Context.Parameters["assemblypath"]);
                if (Environment.Is64BitOperatingSystem)
                {
                    // Either way the marker is written into the folder the product was installed to.
                    File.Create(Path.Combine(installDir, "IsServer.txt")).Dispose();
                }
                else
                {
                    // Only an exact value of "1" marks the machine as server; a missing parameter
                    // leaves it null and nothing is written. File.Create overwrites an existing
                    // marker, and Dispose releases the handle at once.
                    File.Create(Path.Combine(installDir, "IsServer.txt")).Dispose();
                }

            }

            // The base call comes last, so the marker file exists before the remaining install
            // steps run.
            base.Install(stateSaver);
        }

        // Saves the custom parameters to the Install dictionary. 
        // Saving the parameters to the saved state object
        // allows the values to persist to the Commit, Rollback, and Uninstall methods.
        private void SaveCustomParametersInStateSaverDictionary(IDictionary stateSaver, CustomParameters customParameters)
        {
            // Updating an existing key instead of calling Add avoids the exception Add throws on a
            // duplicate key.
            if (stateSaver.Contains(CustomParameters.Keys.MyCustomParameter))
            {
                stateSaver[CustomParameters.Keys.MyCustomParameter] = customParameters.MyCustomParameter;
            }
            else
            {
                stateSaver.Add(CustomParameters.Keys.MyCustomParameter, customParameters.MyCustomParameter);
            }
        }
        //Override Uninstall to perform actions after the main msi uninstallation
        public override void Uninstall(IDictionary savedState)
        {
            // Retrieve the parameters from the saved state.
            CustomParameters customParameters = new CustomParameters(savedState);

            // The parameters read here are not acted on, so uninstalling leaves any marker file in
            // place.
            base.Uninstall(savedState);
        }

        // These methods are for diagnostic purposes only.
        private void PrintMessage(
            string message,
            CustomParameters customParameters)
        {
            MessageBox.Show(message, "Installer Custom Action Fired!",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // Diagnostic method to dump the contents of the installation context.
        private void DumpContext()
        {
            StringBuilder message = new StringBuilder();
            message.Append("Contents of Context.Parameters:\r\n");
            // Values are listed as the context holds them, so an empty parameter shows up with
            // nothing after the equals sign.
            foreach (string key in this.Context.Parameters.Keys)
                message.AppendFormat("\tKey: {0} = {1}\r\n",
                    key, this.Context.Parameters[key]);
            MessageBox.Show(message.ToString(),
                "Contents of the Installer context.",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
