using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration.Install;


namespace WpfCClient.Install
{
    public class CustomParameters
    {
        // The installer parameters that can be provided on the command line.
        public class Keys
        {
            public const string MyCustomParameter = "MyCustomParameter";
        }

        private string _myCustomParameter;

        public string MyCustomParameter
        {
            get { return _myCustomParameter; }
        }

        // Constructor that retrieves the known parameters with their defined names
        // from the installation context.
        public CustomParameters(InstallContext installContext)
        {
            // A parameter missing from the command line gives null rather than throwing.
            _myCustomParameter = installContext.Parameters[Keys.MyCustomParameter];
            
        }

        // Constructor that retrieves the known parameters with their defined names
        // from the Uninstall method savedState dictionary.
        public CustomParameters(System.Collections.IDictionary savedState)
        {
            // Set each parameter with its defined name.
            if (savedState.Contains(Keys.MyCustomParameter))
            {
                // When the key was never saved the value stays null, the same as an absent
                // command-line parameter.
                _myCustomParameter = (string)savedState[Keys.MyCustomParameter];
            }
        }
    }
}
