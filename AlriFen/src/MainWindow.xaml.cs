/*
 * Lets the user edit a small two-line settings file in the shared public documents folder and
 * optionally restart the ObdeDor Windows service so it picks up the change. On load, the file's
 * "IPAdress:" and "useOnlyConfigAddress:" lines fill the address box and the checkbox. Clicking
 * the set button validates the address, rewrites the file in the same format and, if the user
 * agrees, calls RestartService. Reader and writer share the static path and must agree on the key
 * spelling, including "IPAdress".
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Windows;
using System.IO;

namespace AlriFen {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// CommonDocuments is the all-users public documents folder, so the file is machine-wide
        /// rather than per-user.
        /// </summary>
        private static readonly string targetCacheFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "PrisaZa", "ObdeDorForwardAddress.txt");

        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// If the file is missing, the controls keep their XAML defaults.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (File.Exists(targetCacheFilePath)) {
                string ipAddressString = string.Empty;
                string useOnlyConfigAddressString = string.Empty;
                using (StreamReader streamReader = File.OpenText(targetCacheFilePath)) {
                    string readString = streamReader.ReadToEnd();
                    // The split uses only "\r\n", matching what bSet_Click writes; with bare "\n"
                    // endings the whole text becomes one entry and neither value parses.
                    string[] lines = readString.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines) {
                        if (line.StartsWith("IPAdress:")) {
                            ipAddressString = line.Replace("IPAdress:", "");
                        } else if (line.StartsWith("useOnlyConfigAddress:")) {
                            useOnlyConfigAddressString = line.Replace("useOnlyConfigAddress:", "");
                        }
                    }
                }

                IPAddress ipAddress;
                // A missing or unparsable address leaves the text box as it is.
                if (!string.IsNullOrEmpty(ipAddressString) && IPAddress.TryParse(ipAddressString, out ipAddress)) {
                    this.tbAddress.Text = ipAddress.ToString();
                }

                bool useOnlyConfigAddress;
                // bool.TryParse accepts "True"/"False" in any case, which matches how a bool is
                // written in bSet_Click; anything else counts as false.
                if (!bool.TryParse(useOnlyConfigAddressString, out useOnlyConfigAddress)) {
                    useOnlyConfigAddress = false;
                }

                this.cbOverrideAddressFromDC.IsChecked = useOnlyConfigAddress;
            }
        }

        private void bSet_Click(object sender, RoutedEventArgs e) {
            string address = this.tbAddress.Text;
            // IsChecked is nullable for three-state boxes; null counts as unchecked.
            bool useOnlyConfigAddress = this.cbOverrideAddressFromDC.IsChecked.HasValue ? this.cbOverrideAddressFromDC.IsChecked.Value : false;
            IPAddress ipAddress;
            // Invalid input writes nothing and skips the restart prompt.
            if (!string.IsNullOrEmpty(address) && IPAddress.TryParse(address, out ipAddress)) {
                if (!Directory.Exists(Path.GetDirectoryName(targetCacheFilePath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetCacheFilePath));
                }
                // CreateText truncates an existing file, so both lines are always rewritten
                // together.
                using (StreamWriter sw = File.CreateText(targetCacheFilePath)) {
                    // WriteLine adds a trailing line break; on load, RemoveEmptyEntries drops the
                    // empty entry after it.
                    sw.WriteLine("IPAdress:{0}\r\nuseOnlyConfigAddress:{1}", ipAddress.ToString(), useOnlyConfigAddress);
                }
                if (MessageBox.Show("ObdeDor service needs to be restarted. Do you want to restart it now?", "Restart ObdeDor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    // RestartService runs synchronously on the UI thread and can block for up to
                    // two 30-second waits.
                    this.bSet.IsEnabled = false;
                    this.lStatus.Content = "Restarting service...";
                    RestartService();
                    this.lStatus.Content = string.Empty;
                    this.bSet.IsEnabled = true;
                }
            } else {
                MessageBox.Show(string.Format("Entered value '{0}' seems to be an invalid IP address.", address), "Invalid value", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Timeouts on stop or start are reported in a message box and end the method early, so the
        /// success message appears only after the service reaches Running.
        /// </summary>
        private void RestartService() {
            // Checking the installed services first avoids querying the status of a service that
            // does not exist.
            if (!ServiceController.GetServices().Any(q => "ObdeDor".Equals(q.ServiceName))) {
                MessageBox.Show("ObdeDor service seems to be missing. Please contact support", "Missing ObdeDor", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ServiceController serviceController = new ServiceController("ObdeDor");
            // Stop is sent only to a service that is not already stopped or stopping; a stopping
            // one is waited for too, as Start fails until it has stopped.
            if (serviceController.Status != ServiceControllerStatus.Stopped) {
                if (serviceController.Status != ServiceControllerStatus.StopPending) {
                    serviceController.Stop();
                }
                try {
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                } catch (System.ServiceProcess.TimeoutException) {
                    MessageBox.Show("Could not stop ObdeDor service within 30 seconds. Please try to restart it again later.", "Failed to stop ObdeDor", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // Reached when the service was already stopped or was confirmed stopped above.
            serviceController.Start();
            try {
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            } catch (System.ServiceProcess.TimeoutException) {
                MessageBox.Show("Could not start ObdeDor service within 30 seconds. Please try to restart it again.", "Failed to start ObdeDor", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            MessageBox.Show("ObdeDor service was restarted successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
