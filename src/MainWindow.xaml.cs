/*
 * Starts the launcher window. Tracing goes to a file in the temp folder, and the view model is
 * made the DataContext. The StartScheduler, StartQuataRenY and StartCloudPaymentTerminalManager
 * switches log in, update the modules, launch the module and close the window. Without them, the
 * Loaded handler starts either support mode or the normal login and update, and a failure closes
 * the window. Every close, including those from the switches, first asks the view model to delete
 * the certificate if necessary. A context menu offers uninstall, desktop shortcuts and autostart
 * of the payment terminal manager.
 */
using System;
using CloudConnector.Controls;
using CloudConnector.Domain;
using CloudConnector.Utilities;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CloudConnector
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns null if DataContext is ever set to something other than a MainViewModel.
        /// </summary>
        private MainViewModel ViewModel
        {
            get { return DataContext as MainViewModel; }
        }


        public MainWindow()
        {
            EDTracing.SetTracing("CloudConnector.txt", Path.GetTempPath());
            // The DataContext is set before InitializeComponent, so the XAML bindings resolve
            // against the view model as the window loads.
            DataContext = new MainViewModel();
            InitializeComponent();

            Closing += (d, e) => {
                ViewModel.DeleteCertificateIfNecessary();
            };

            var cmdArgs = Environment.GetCommandLineArgs();

            // The switch can appear anywhere in the arguments and is matched case-insensitively,
            // but the person is always read from the last argument. For "StartScheduler <guid>"
            // the module gets "-p <guid>". If the switch itself is last, the parse fails and the
            // module gets an empty argument string.
            if (cmdArgs.Any(s => s.Equals("StartScheduler", StringComparison.InvariantCultureIgnoreCase)))
            {
                Guid selectPersonWithGuid;
                // The parse result is ignored: a failed parse leaves Guid.Empty, which the next
                // lines treat as "no person".
                Guid.TryParse(cmdArgs.Last(), out selectPersonWithGuid);

                if (LoginAndUpdateClientModules())
                {
                    ViewModel.LaunchModule(ClientModuleIdentifier.Scheduler, selectPersonWithGuid == Guid.Empty ? string.Empty : string.Format("-p {0}", selectPersonWithGuid));                    
                    // The window closes only after a successful login and update. On failure it
                    // stays open, and the remaining checks and the Loaded handler still run.
                    Close();
                }
            }

            if (cmdArgs.Any(s => s.Equals("StartQuataRenY", StringComparison.InvariantCultureIgnoreCase)))
            {
                Guid selectPersonWithGuid;
                Guid.TryParse(cmdArgs.Last(), out selectPersonWithGuid);

                if (LoginAndUpdateClientModules())
                {
                    ViewModel.LaunchModule(ClientModuleIdentifier.QuataRenY, selectPersonWithGuid == Guid.Empty ? string.Empty : string.Format("-p {0}", selectPersonWithGuid));                    
                    Close();
                }
            }

            // This module is always started without a person argument.
            if (cmdArgs.Any(s => s.Equals("StartCloudPaymentTerminalManager", StringComparison.InvariantCultureIgnoreCase)))
            {
                if (LoginAndUpdateClientModules())
                {
                    ViewModel.LaunchModule(ClientModuleIdentifier.CloudPaymentTerminalManager, string.Empty);
                    
                    Close();
                }
            }

            // cmdArgs[0] is the executable path, so support mode needs at least four entries, with
            // the switch matched exactly at index 1. Any other shape falls through to the normal
            // login.
            Loaded += (d, e) =>
                {
                    if (cmdArgs.Length > 3 && cmdArgs[1] == "StartSpecialConnectorForSupport") //"StartSpecialConnectorForSupport branchName SupportSecureAccessGuid".
                    {
                        var branchName = cmdArgs[2];
                        var accessGuid = cmdArgs[3];

                        // In support mode the normal login and module update are not run here. The
                        // window stays open only if the support start succeeds.
                        if (!ViewModel.StartSupportCloudConnector(branchName, accessGuid))
                                Close();                        
                    }
                    else if (!LoginAndUpdateClientModules())
                        Close();
                };
        }        

        /// <summary>
        /// Because of &amp;&amp;, the module update runs only when login returns true. Both steps
        /// run inside MutexUtility.ExecuteInAMutex with a five-second value, and its result is
        /// returned.
        /// </summary>
        private bool LoginAndUpdateClientModules() {
            return MutexUtility.ExecuteInAMutex(() => ViewModel.Login() && ViewModel.UpdateClientModulesIfNecessary(), TimeSpan.FromSeconds(5));
        }
        
        private void LaunchModule_OnClicked(object sender, RoutedEventArgs e)
        {
            // The cast throws if the sender is not an EDButton. Its DataContext is the module
            // bound to the clicked item.
            var module = ((EDButton)sender).DataContext as Module;

            if (module == null)
                return;

            // A false result means the module could not be started, and the user is told its
            // executable was not found.
            if (!ViewModel.LaunchModule(module.Identifier)) {
                EDMessageBox.Show(GeneralStrings.ExecutableNotFoundMessage, GeneralStrings.Error, GeneralStrings.Ok);
            }

        }

        private void OpenContextMenu_OnClick(object sender, RoutedEventArgs e) {
            // With no modules listed, no menu is shown at all.
            if (!ViewModel.Modules.Any())
                return;
            
            var contextMenu = new ContextMenu();
            var resources = new ResourceDictionary { Source = new Uri("/CloudConnector;component/Themes/ContextMenuStyle.xaml", UriKind.RelativeOrAbsolute) };
            contextMenu.Style = resources["EdContextMenu"] as Style;

            var uninstallMenuItem = new MenuItem() {Header = GeneralStrings.Uninstall};
            uninstallMenuItem.Click += (d, a) => {
                // Uninstall proceeds only when the right-hand button, which carries the Yes text,
                // is chosen.
                if (EDMessageBox.Show(GeneralStrings.ReallyUninstall, GeneralStrings.Confirmation, GeneralStrings.No, GeneralStrings.Yes) != ShowMessageResult.Right)
                    return;

                // The cloud folder is deleted only if deleting the shortcuts succeeded. Afterwards
                // the module list is hidden while login and module update run again, and the
                // window closes if they fail.
                if (ViewModel.DeleteDesktopShortCuts() && ViewModel.DeleteCloudFolder())
                {
                    ModulesItemsControl.Visibility = Visibility.Hidden;
                    if (!LoginAndUpdateClientModules())
                        Close();
                    else
                        ModulesItemsControl.Visibility = Visibility.Visible;
                }
                else
                    EDMessageBox.Show(GeneralStrings.UninstallFailedMessage, GeneralStrings.Error, GeneralStrings.Ok);
            };
            contextMenu.Items.Add(uninstallMenuItem);

            var createShortcutsMenuItem = new MenuItem() { Header = GeneralStrings.CreateDesktopShortCuts };
            createShortcutsMenuItem.Click += (d, a) => {
                // Existing shortcuts are removed first, then created anew. Neither result is
                // checked.
                ViewModel.DeleteDesktopShortCuts();
                ViewModel.CreateDesktopShortCuts();
            };
            contextMenu.Items.Add(createShortcutsMenuItem);

            var autoStartPaymentTerminalManagerMenuItem = new MenuItem() { Header = GeneralStrings.PutPaymenterminalManagerInWindowsAutoStartFolder };
            autoStartPaymentTerminalManagerMenuItem.Click += (d, a) => {
                ViewModel.CopyPaymentTerminalMangerIntoAutoStart();
            };
            contextMenu.Items.Add(autoStartPaymentTerminalManagerMenuItem);

            // The menu is opened directly, without a placement target set.
            contextMenu.IsOpen = true;
        }
    }
}
