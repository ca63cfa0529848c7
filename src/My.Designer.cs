#pragma warning disable 1591

namespace CloudRecorderClient {
    internal static class My {
        private static Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase _windowsApplication = null;
        
        private static Microsoft.VisualBasic.ApplicationServices.ApplicationBase _application = null;
        
        private static Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase _consoleApplication = null;
        
        private static Microsoft.VisualBasic.Devices.Computer _clientcomputer = null;
        
        private static Microsoft.VisualBasic.Devices.ServerComputer _servercomputer = null;
        
        private static Microsoft.VisualBasic.ApplicationServices.User _windowsuser = null;
        
        private static Microsoft.VisualBasic.ApplicationServices.WebUser _webuser = null;
        
        private static Microsoft.VisualBasic.Logging.Log _log = null;

        public static Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase ApplicationOfWindows {
            get {
                if ((My._windowsApplication == null)) {
                    My._windowsApplication = new Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase();
                }
                return My._windowsApplication;
            }
        }
        
        public static Microsoft.VisualBasic.ApplicationServices.ApplicationBase ApplicationOfLibrary {
            get {
                if ((My._application == null)) {
                    My._application = new Microsoft.VisualBasic.ApplicationServices.ApplicationBase();
                }
                return My._application;
            }
        }
        
        public static Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase ApplicationOfConsole {
            get {
                if ((My._consoleApplication == null)) {
                    My._consoleApplication = new Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase();
                }
                return My._consoleApplication;
            }
        }
        
        public static Microsoft.VisualBasic.Devices.Computer ComputerOfClient {
            get {
                if ((My._clientcomputer == null)) {
                    My._clientcomputer = new Microsoft.VisualBasic.Devices.Computer();
                }
                return My._clientcomputer;
            }
        }
        
        public static Microsoft.VisualBasic.Devices.ServerComputer ComputerOfServer {
            get {
                if ((My._servercomputer == null)) {
                    My._servercomputer = new Microsoft.VisualBasic.Devices.ServerComputer();
                }
                return My._servercomputer;
            }
        }
        
        public static Microsoft.VisualBasic.ApplicationServices.User UserOfWindows {
            get {
                if ((My._windowsuser == null)) {
                    My._windowsuser = new Microsoft.VisualBasic.ApplicationServices.User();
                }
                return My._windowsuser;
            }
        }
        
        public static Microsoft.VisualBasic.ApplicationServices.WebUser UserOfWeb {
            get {
                if ((My._webuser == null)) {
                    My._webuser = new Microsoft.VisualBasic.ApplicationServices.WebUser();
                }
                return My._webuser;
            }
        }
        
        public static Microsoft.VisualBasic.Logging.Log Log {
            get {
                if ((My._log == null)) {
                    My._log = new Microsoft.VisualBasic.Logging.Log();
                }
                return My._log;
            }
        }
    }
}

#pragma warning restore 1591
