/*
 * Windows Forms front end that runs a fixed sequence of agent checks through
 * DiagnosticToolProcess, lists each outcome as a colored line, and offers repairs, manual fixes
 * and a service restart. StartDiagnosticAction walks the steps on the UI thread, and DisplayResult
 * colors each result and opens the matching dialog. The dialog handlers steer the rest of the run
 * through three shared flags that make later steps skip and decide whether the run ends with a
 * finish message, waits on the repair panel, or starts over. SetInitialViewState replaces
 * diagnosticProcess and clears those flags, so handlers that stop or redirect a run set their flag
 * after calling it. Dependency assemblies are loaded from embedded resources on demand, and the
 * service restart runs on a BackgroundWorker.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using DiagnosticToolEmbedded;
using System.Diagnostics;
using System.Drawing;
using System.Text;

namespace DiagnosticGui
{
    public partial class DiagGui : Form
    {
        /// <summary>
        /// Replaced by every SetInitialViewState, including resets in the middle of a run, so
        /// values read by earlier steps do not carry over to the steps that follow.
        /// </summary>
        private DiagnosticToolProcess diagnosticProcess;
        /// <summary>
        /// The result most recently shown by DisplayResult. The resume check in
        /// StartDiagStepExecution and the Validate handler read it; cancel and restart set it to
        /// null.
        /// </summary>
        private StringResult currentStringResult;

        /// <summary>
        /// Wording matches the Abort, Retry and Ignore buttons of the error dialog it is appended
        /// to.
        /// </summary>
        private const string errorQuestion = "To start again the diagnostic process, choose Retry. To ignore this error and keep going, choose Ignore. To stop the diagnostic process, choose Abort.";
        private const string networkCheck = "Please ensure that your device network configuration is correct.";

        // CheckList
        int currentCheck = 0;

        // User Control on Auto Resolver
        private bool waitingUserInput;

        // Diagnostic Restart or Cancel flags
        private bool needDiagnosticRestart;
        /// <summary>
        /// Together with the two flags above, any true value makes StartDiagStepExecution skip
        /// steps and withholds the finish message. Only StartCancelDiagnostic and the OK branch of
        /// the failure dialog set this one, and it stays set until the next SetInitialViewState.
        /// </summary>
        private bool cancelDiagnosticProcess;

        public DiagGui()
        {
            // Registered before SetInitialViewState, the first call here that creates a
            // DiagnosticToolProcess, so a dependency the runtime cannot find on disk can be served
            // from this executable's own resources.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // Embedded dll loaded from resource
                string resourceName = new AssemblyName(args.Name).Name + ".dll";
                // Matched by suffix: a request for Example.Lib, Version=... gives Example.Lib.dll,
                // and the first manifest resource whose name ends with it is taken, whatever
                // prefix it carries. Returning null when nothing matches lets the load fail as it
                // would without the handler.
                string resource = Array.Find(this.GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(resourceName));
                if (resource == null)
                {
                    return null;
                }

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    // The whole resource is read into one buffer sized from the stream length, and
                    // the assembly is loaded from those bytes rather than from a file.
                    Byte[] assemblyData = new Byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
            InitializeComponent();
            // Runs after InitializeComponent because it configures the controls. The extract
            // button starts disabled, since no run has produced any lines yet.
            SetInitialViewState();
        }

        /// <summary>
        /// Stops the current run: its remaining steps are skipped and no finish message is shown.
        /// Callers reset the view first, because that reset clears all three flags; in the reverse
        /// order the cancel flag would be lost and the remaining steps would run. Setting
        /// currentAction to None and dropping currentStringResult leaves no pending repair behind.
        /// </summary>
        private void StartCancelDiagnostic()
        {
            HideAndDisableAutoResolver();
            waitingUserInput = false;
            needDiagnosticRestart = false;
            cancelDiagnosticProcess = true;
            currentStringResult = null;
            diagnosticProcess.currentAction = DiagnosticActions.None;
        }

        /// <summary>
        /// Pauses the run for the repair panel. Later steps are skipped, apart from the resume
        /// match in StartDiagStepExecution, and the view is left as it is, so a panel that is
        /// already shown stays visible.
        /// </summary>
        private void StartWaitingUserInput()
        {
            waitingUserInput = true;
            needDiagnosticRestart = false;
            cancelDiagnosticProcess = false;
        }

        /// <summary>
        /// Requests a full rerun. The current StartDiagnosticAction skips its remaining steps and,
        /// after its loop, resets the view and calls itself again. Unlike a cancel,
        /// diagnosticProcess is kept until that reset.
        /// </summary>
        private void StartRestartDiagnostic()
        {
            HideAndDisableAutoResolver();
            waitingUserInput = false;
            needDiagnosticRestart = true;
            cancelDiagnosticProcess = false;
            currentStringResult = null;
            diagnosticProcess.currentAction = DiagnosticActions.None;
        }

        /// <summary>
        /// Creates a fresh process and clears all three flags. The list and currentCheck are not
        /// reset, so lines from earlier runs stay above the new ones and go into any extract.
        /// disableExtract is false when a run stops part way, so the lines listed so far can still
        /// be exported.
        /// </summary>
        private void SetInitialViewState(bool disableExtract = true)
        {
            diagnosticProcess = new DiagnosticToolProcess();
            HideAndDisableAutoResolver();
            StartDiagnosticButton.Enabled = true;
            SendDiagnosticButton.Enabled = !disableExtract;

            DiagResultTestContainer.CheckBoxes = true;
            DiagResultTestContainer.View = View.Details;
            DiagResultTestContainer.Scrollable = true;
            EndWaitMode();

            waitingUserInput = false;
            needDiagnosticRestart = false;
            cancelDiagnosticProcess = false;
        }

        /// <summary>
        /// Hides every control of the panel, Validate included, and empties the two explanatory
        /// labels so that a later panel does not show old text.
        /// </summary>
        private void HideAndDisableAutoResolver()
        {
            AutoRepairGroupBox.Enabled = false;
            foreach (Control item in AutoRepairGroupBox.Controls)
            {
                item.Hide();
            }
            ActionRepairDescription.Text = ""; // Explications on what is the action
            ExempleLabel.Text = ""; // Content exemple
        }
        
        /// <summary>
        /// Shows every panel control, then hides the proxy login and password labels and boxes
        /// again unless isProxy is set. The boxes are emptied here, so callers must fill them after
        /// this call, as LaunchRepairWithParameters does. The description and example labels are
        /// left to the caller.
        /// </summary>
        private void ShowAndEnableAutoResolver(string name, bool isProxy)
        {
            AutoRepairGroupBox.Enabled = true;
            foreach (Control item in AutoRepairGroupBox.Controls)
            {
                item.Show();
            }
            if (isProxy)
            {
                PasswordLabel.Show();
                ProxyUserNameLabel.Show();
                UserNameBox.Show();
                passwordBox.Show();
            }
            else
            {
                PasswordLabel.Hide();
                ProxyUserNameLabel.Hide();
                UserNameBox.Hide();
                passwordBox.Hide();
            }
            UserNameBox.Text = string.Empty;
            FirstTextBox.Text = string.Empty;
            passwordBox.Text = string.Empty;
            FirstLabel.Text = name; // Name of the parameter
        }

        private void StartDiagnosticAction()
        {
            StartWaitMode();
            // Each run starts at Ok. DisplayResult raises the state to Warning or Error, and
            // DisplayFinishDiagnosticMsg picks its message from it.
            diagnosticProcess.diagState = DiagnosticProcessState.Ok;
            // Both buttons stay off until the finish message or a view reset turns them back on.
            // While the repair panel waits for input, they stay off.
            SendDiagnosticButton.Enabled = false;
            StartDiagnosticButton.Enabled = false;

            // Start Diagnostic
            StartDiagStepExecution(DiagnosticActions.FindConfigFile);
            // Steps run strictly in this order. Once any flag is set, each later call does nothing
            // except the resume match in StartDiagStepExecution.
            StartDiagStepExecution(DiagnosticActions.OpenConfigFile);
            StartDiagStepExecution(DiagnosticActions.CheckConfigFile);
            StartDiagStepExecution(DiagnosticActions.CheckCertificate);
            StartDiagStepExecution(DiagnosticActions.CheckAgentStarted);
            StartDiagStepExecution(DiagnosticActions.CheckTrayStarted);
            StartDiagStepExecution(DiagnosticActions.CheckFreeSpace);
            StartDiagStepExecution(DiagnosticActions.FindManagerUrl);
            StartDiagStepExecution(DiagnosticActions.CheckGoogleDNSPing);
            StartDiagStepExecution(DiagnosticActions.CheckManagerUrl);         
            StartDiagStepExecution(DiagnosticActions.FindEnrollmentState);
            StartDiagStepExecution(DiagnosticActions.CheckEnrollmentState);
            StartDiagStepExecution(DiagnosticActions.FindPulseState);
            StartDiagStepExecution(DiagnosticActions.CheckPulseState);
            StartDiagStepExecution(DiagnosticActions.FindKindOfIdentifier);
            StartDiagStepExecution(DiagnosticActions.CHeckKindOfIdentifier);
            StartDiagStepExecution(DiagnosticActions.FindSavedHash);
            StartDiagStepExecution(DiagnosticActions.CheckSavedHashCorrect);
            StartDiagStepExecution(DiagnosticActions.FindProxyValues);
            StartDiagStepExecution(DiagnosticActions.CheckProxyValueCorrect);
            StartDiagStepExecution(DiagnosticActions.FindNetworkInterfaceUp);
            StartDiagStepExecution(DiagnosticActions.CheckNetWorkInterfaceIpAddress);
            StartDiagStepExecution(DiagnosticActions.CheckNetworkInterfaceDns);
            StartDiagStepExecution(DiagnosticActions.CheckNetworkInterfaceDhcp);
            StartDiagStepExecution(DiagnosticActions.CheckServerConnection);

            // A flag still set at this point means the run was stopped, is waiting on the panel,
            // or will start over. The finish message is shown only for a run that went through to
            // the end.
            EndWaitMode();

            // Ending 
            if (!DiagnosticStopOrReset())
            {
                DisplayFinishDiagnosticMsg();
            }

            // ReStart Flow if the parameter needs a refresh
            if (needDiagnosticRestart)
            {
                // The rerun is a nested call on the same stack, so this call returns only after
                // the new run, and any reruns it requests, have finished. SetInitialViewState
                // clears the restart flag first; without that, every step of the new run would be
                // skipped.
                SetInitialViewState();
                StartDiagnosticAction();
            }
        }

        /// <summary>
        /// True while the run must not go on normally. Steps use it to decide whether to skip, and
        /// the end of a run uses it to withhold the finish message.
        /// </summary>
        private bool DiagnosticStopOrReset()
        {
            return waitingUserInput || needDiagnosticRestart || cancelDiagnosticProcess;
        }

        /// <summary>
        /// Reached only when a run ends with no flag set. The text and icon follow diagState, and
        /// both Ok and Warning ask for a service restart. Start and extract are turned back on only
        /// after the modal box closes.
        /// </summary>
        private void DisplayFinishDiagnosticMsg()
        {
            EndWaitMode();

            string messageToDisplay = string.Empty;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            switch (diagnosticProcess.diagState)
            {
                case DiagnosticProcessState.Ok:
                    messageToDisplay = "The Diagnostic process finished successfully without any error. Please restart the agent service in order to complete the diagnosis.";
                    icon = MessageBoxIcon.None;
                    break;
                case DiagnosticProcessState.Warning:
                    messageToDisplay = "The Diagnostic process finished successfully with one or more warning that can be safely ignored. Please restart the agent service in order to complete the diagnosis.";
                    icon = MessageBoxIcon.Warning;
                    break;
                case DiagnosticProcessState.Error:
                    messageToDisplay = "The Diagnostic process finished with errors.";
                    icon = MessageBoxIcon.Error;
                    break;
            }

            MessageBox.Show(this, messageToDisplay, "Agent Diagnostic", MessageBoxButtons.OK, icon);

            // Enabling Buttons
            SendDiagnosticButton.Enabled = true;
            StartDiagnosticButton.Enabled = true;
        }

        /// <summary>
        /// Runs one step and shows its result unless a flag is set. With the cancel or restart flag
        /// set, every remaining step is skipped without a line in the list.
        /// </summary>
        private void StartDiagStepExecution(DiagnosticActions action)
        {
            if (!DiagnosticStopOrReset())
            {
                // Start the Diagnostic Phase
                StringResult result = diagnosticProcess.ExecuteDiagnostic(action);
                DisplayResult(result);
            }
            else if (waitingUserInput)
            {
                // While waiting for input, reaching the action that asked for it resets the view
                // and clears the flags. The steps after it then run on the new process, while that
                // action itself is not run again. Only OK on a failed repair's dialog leads here,
                // so the new process starts in the error state for the finish message.
                if (currentStringResult.action == action)
                {
                    // Go back to this action
                    SetInitialViewState(false);
                    StartWaitMode();
                    diagnosticProcess.diagState = DiagnosticProcessState.Error;
                }
            }
        }

        /// <summary>
        /// Appends the step's line and reacts according to the result's repair kind. The
        /// actionRepair tests come before the resolutionAction test, so DisplayError, Ignore and
        /// FAILED results are handled by their kind even when they carry a resolution. Only a
        /// result with none of those kinds and no resolution is a green pass. For example, an
        /// Ignore result on a run already in Error adds an orange line and leaves the state at
        /// Error, while on an Ok run it lowers the outcome to Warning.
        /// </summary>
        private void DisplayResult(StringResult result)
        {
            // This is necessary otherwise the next diagnostic step could go to a wrong diagnostic error exception display
            currentStringResult = result;
            DiagnosticToolProcess.CurrentException = null;

            // display Diagnostic result
            string stepResult = GetTextForDiagnosticStep(result.action) + result.result;
            if (result.actionRepair == DiagnosticRepairActions.DisplayError)
            {
                AddItemToCheckList(stepResult, Color.Red);
                DisplayCurrentErrorAndStopCheckingTheConfiguration(result);
                // Set after the dialog returns, so it lands on whichever process the dialog left
                // in diagnosticProcess. After Ignore that is the same process, so the finish
                // message reports errors.
                diagnosticProcess.diagState = DiagnosticProcessState.Error;
            }
            else if (result.actionRepair == DiagnosticRepairActions.Ignore)
            {
                stepResult += " (can be ignored)";
                AddItemToCheckList(stepResult, Color.Orange);
                // can be ignored
                if (diagnosticProcess.diagState != DiagnosticProcessState.Error)
                {
                    diagnosticProcess.diagState = DiagnosticProcessState.Warning;
                }
            }
            else if (result.actionRepair == DiagnosticRepairActions.FAILED)
            {
                AddItemToCheckList(stepResult, Color.MediumVioletRed);
                // The state is not set in this branch. On OK the dialog starts a nested run, and
                // that run's own state drives its finish message.
                ShowFailDiagnosticDialogBox(result);
            }
            else if (result.resolutionAction == null)
            {
                AddItemToCheckList(stepResult, Color.Green);
            }
            else // Ask the user a question
            {
                AddItemToCheckList(stepResult, Color.Red);
                ProposeResolutionAction(result);
                // Also applied after No, which replaced the process and let the run go on, so that
                // run still ends with the error message.
                diagnosticProcess.diagState = DiagnosticProcessState.Error;
            }

            // Create smooth design
            Stopwatch timer = new Stopwatch();
            // The stopwatch runs only while DoEvents is pumping. Each step therefore adds at least
            // half a second of pumped time, during which the list repaints and clicks on enabled
            // controls are handled.
            timer.Reset();
            while (timer.ElapsedMilliseconds < 500)
            {
                timer.Start();
                System.Windows.Forms.Application.DoEvents();
                timer.Stop();
            }
        }

        // Help method on design
        private void ShowFailDiagnosticDialogBox(StringResult resultFail)
        {
            // Uses the FAILED lead-in plus a Cancel hint. Wait mode is dropped while the modal box
            // is open and restored afterwards, the same pattern every dialog here follows, so the
            // marquee never runs behind a dialog.
            string message = GetMessageBoxQuestion(resultFail.actionRepair);
            message += Environment.NewLine + Environment.NewLine + "Press Cancel to stop the Diagnostic process";
            EndWaitMode();
            DialogResult dialogResult = MessageBox.Show(this, message, "Diagnostic Tool", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
            StartWaitMode();

            if (dialogResult == DialogResult.Cancel)
            {
                // The reset comes before the cancel flag, because the reset clears all flags. The
                // extract button is enabled so that the partial list can still be exported.
                SetInitialViewState(false);
                StartCancelDiagnostic();
            }
            else
            {
                // OK sets the input flag before starting again, so the new run skips the steps up
                // to the failed action and continues after it. That run ends the diagnostic, so
                // the run that raised this dialog stops without a finish message or a restart.
                SetInitialViewState(false);
                StartWaitingUserInput();
                //start the diag from the beginning
                StartDiagnosticAction();
                // These run only after the nested run has returned.
                waitingUserInput = false;
                cancelDiagnosticProcess = true;
            }
        }
        
        /// <summary>
        /// The new item is reached through currentCheck rather than through the return value of
        /// Add. This works because items are only added here and never removed, so currentCheck
        /// equals the new item's index. Every line is checked and scrolled into view, whatever its
        /// color.
        /// </summary>
        private void AddItemToCheckList(string lineFullToDisplay, Color color)
        {
            DiagResultTestContainer.Items.Add(lineFullToDisplay);
            DiagResultTestContainer.Scrollable = true;
            DiagResultTestContainer.Items[currentCheck].ForeColor = color;
            DiagResultTestContainer.Items[currentCheck].Checked = true;
            DiagResultTestContainer.Items[currentCheck].EnsureVisible();
            currentCheck++;
        }

        /// <summary>
        /// Shown for DisplayError results. Abort resets the view and cancels the run. Retry keeps
        /// the process but requests a full rerun once the current loop ends. Ignore lets the next
        /// step run on the same process.
        /// </summary>
        private void DisplayCurrentErrorAndStopCheckingTheConfiguration(StringResult resultFail)
        {
            HideAndDisableAutoResolver();

            // The text is built from the DisplayError lead-in, a line break, the error text, the
            // network reminder, and then the explanation of the three buttons. When no exception
            // is recorded, the error text is the step label plus the result.
            string displayMessage = GetMessageBoxQuestion(resultFail.actionRepair);

            displayMessage += Environment.NewLine;

            string exceptionMessage = DiagnosticToolProcess.CurrentException != null ? DiagnosticToolProcess.CurrentException.Message : (GetTextForDiagnosticStep(resultFail.action) + " " + resultFail.result);
            displayMessage += exceptionMessage;
            displayMessage += Environment.NewLine + Environment.NewLine + networkCheck;
            displayMessage += Environment.NewLine + Environment.NewLine + errorQuestion;

            EndWaitMode();

            DialogResult dialogResult = MessageBox.Show(this, displayMessage, "Diagnostic Error Display", MessageBoxButtons.AbortRetryIgnore,
                                                            MessageBoxIcon.Error);
            StartWaitMode();

            if (dialogResult == DialogResult.Abort)
            {
                SetInitialViewState(false);
                StartCancelDiagnostic();
                return;
            }
            else if (dialogResult == DialogResult.Retry)
            {
                // Unlike Abort, the view is not reset here. The reset happens when the current run
                // reaches its end and starts the rerun.
                StartRestartDiagnostic();
                return;
            }
            else // continue
            {
                HideAndDisableAutoResolver();
                StartWaitMode();
            }
        }

        // Help method on design
        private void ProposeResolutionAction(StringResult resultFail)
        {
            // Asks Yes, No or Cancel for a result that carries a repair. Yes runs the repair. No
            // resets to a fresh process and lets the remaining steps run on it. Cancel resets and
            // stops the run.
            string displayMessage = GetMessageBoxQuestion(resultFail.actionRepair);

            if (resultFail.actionRepair != DiagnosticRepairActions.Ignore)
            {
                displayMessage += Environment.NewLine + "Press cancel will stop the Diagnostic process";
                EndWaitMode();
                DialogResult dialogResult = MessageBox.Show(this, displayMessage, "Manual Resolution Requested", MessageBoxButtons.YesNoCancel,
                                                                MessageBoxIcon.Warning);
                StartWaitMode();

                if (dialogResult == DialogResult.Yes)
                {
                    // launch the repair
                    LaunchRepairWithParameters(resultFail);

                    // optimization for repair that don't lock the diag loop
                    if (!waitingUserInput)
                    {
                        // This branch runs when the repair ran directly and did not open the
                        // panel. The same result object is listed again with whatever outcome it
                        // holds after the repair, and if it still carries a repair the question is
                        // asked again.
                        DisplayResult(resultFail);
                        // The dialogs shown for the new result may have stopped, ended or
                        // restarted the run already.
                        if (!DiagnosticStopOrReset())
                        {
                            // A directly repaired step does not resume in place. The remaining
                            // steps are skipped, and the whole run starts over once the loop ends.
                            StartRestartDiagnostic();
                        }
                        return;
                    }
                }
                else if (dialogResult == DialogResult.Cancel)
                {
                    SetInitialViewState(false);
                    StartCancelDiagnostic();
                    return;
                }
                else if (dialogResult == DialogResult.No)
                {
                    // The reset ended wait mode, so it is started again. No flag is set, so the
                    // run goes on with the next step on the new process.
                    SetInitialViewState(false);
                    StartWaitMode();
                }
            }
        }

        /// <summary>
        /// Direct repairs call resolutionAction at once, and ReplaceConfigFile passes the
        /// configuration file path. Kinds that need input instead describe and show the panel,
        /// prefill it, and set waitingUserInput, so the run stops until Validate hands over the
        /// entered values. Kinds without a case, such as DisplayError, do nothing.
        /// </summary>
        private void LaunchRepairWithParameters(StringResult result)
        {
            // Auto resolver designed for user's action validation
            switch (result.actionRepair)
            {
                case DiagnosticRepairActions.ReplaceConfigFile:
                    result.resolutionAction(new[] { DiagnosticToolProcess.ConfigFilePath });
                    break;
                case DiagnosticRepairActions.SetDefaultFile:
                    result.resolutionAction();
                    break;
                case DiagnosticRepairActions.StartAgentTray:
                    result.resolutionAction();
                    break;
                case DiagnosticRepairActions.StartAgentService:
                     result.resolutionAction();
                    break;
                case DiagnosticRepairActions.AddManagerUrlKey:
                    ActionRepairDescription.Text = "This field needs to contains the server URL";
                    ExempleLabel.Text = "exemple : https://myServerDns.com:443";
                    ShowAndEnableAutoResolver("Manager Url", false);
                    // Filled after ShowAndEnableAutoResolver, which empties the boxes, so the box
                    // opens with CurrentNode's value instead of blank. The other input cases
                    // follow the same order.
                    FirstTextBox.Text = DiagnosticToolProcess.CurrentNode;
                    StartWaitingUserInput();
                    break;
                case DiagnosticRepairActions.AddEnrollmentStateKey:
                    ActionRepairDescription.Text = "This field needs to be set to false if no certificate are inside the bin folder";
                    ExempleLabel.Text = "Correct values : True - False";
                    ShowAndEnableAutoResolver("Enrollment State", false);
                    FirstTextBox.Text = DiagnosticToolProcess.CurrentNode;
                    StartWaitingUserInput();
                    break;
                case DiagnosticRepairActions.AddIdentityKey:
                    ActionRepairDescription.Text = "This field is the identification mode for the agent";
                    ExempleLabel.Text = "Correct values : sid - mac";
                    ShowAndEnableAutoResolver("Identification Mode", false);
                    FirstTextBox.Text = DiagnosticToolProcess.CurrentNode;
                    StartWaitingUserInput();
                    break;
                case DiagnosticRepairActions.DeleteSavedHashKey:
                    result.resolutionAction();
                    break;
                case DiagnosticRepairActions.AddProxyKey:
                    ActionRepairDescription.Text = "This setting is all the keys that are used to login the configured proxy" + Environment.NewLine + "Leave all blank if no proxy settings are required on this device";
                    ExempleLabel.Text = "";
                    ShowAndEnableAutoResolver("Proxy Url", true);
                    // Order matters: each FindNodeInConfigFile call overwrites CurrentNode, so the
                    // URL must be copied before the login and password lookups.
                    FirstTextBox.Text = DiagnosticToolProcess.CurrentNode;
                    diagnosticProcess.FindNodeInConfigFile("Proxy.Login");
                    UserNameBox.Text = DiagnosticToolProcess.CurrentNode;
                    diagnosticProcess.FindNodeInConfigFile("Proxy.Password");
                    passwordBox.Text = DiagnosticToolProcess.CurrentNode;
                    StartWaitingUserInput();
                    break;
            }
        }

        /// <summary>
        /// Gives the label placed before each result in the list and in the error dialog. An action
        /// without a case returns null, which concatenates as an empty string.
        /// </summary>
        private string GetTextForDiagnosticStep(DiagnosticActions action)
        {
            string stepInDiagnostic = null;
            switch (action)
            {
                case DiagnosticActions.CheckFreeSpace: stepInDiagnostic = ("Check hat at least 50mo are free on disk C : "); break;
                case DiagnosticActions.CheckAgentStarted: stepInDiagnostic = ("Check agent service state : "); break;
                case DiagnosticActions.CheckTrayStarted: stepInDiagnostic = ("Check agent tray state : "); break;
                case DiagnosticActions.FindConfigFile: stepInDiagnostic = ("Find the configuration file : "); break;
                case DiagnosticActions.OpenConfigFile: stepInDiagnostic = ("open the configuration file : "); break;
                case DiagnosticActions.CheckConfigFile: stepInDiagnostic = ("Check the configuration file format : "); break;
                case DiagnosticActions.CheckCertificate: stepInDiagnostic = ("Check that a certificate exists: "); break;
                case DiagnosticActions.FindManagerUrl: stepInDiagnostic = ("Find the server url : "); break;
                case DiagnosticActions.CheckManagerUrl: stepInDiagnostic = ("Check the server url : "); break;
                case DiagnosticActions.FindEnrollmentState: stepInDiagnostic = ("Find the enrollement State : "); break;
                case DiagnosticActions.CheckEnrollmentState: stepInDiagnostic = ("Check the enrollement State : "); break;
                case DiagnosticActions.FindPulseState: stepInDiagnostic = ("Find the pulse value : "); break;
                case DiagnosticActions.CheckPulseState: stepInDiagnostic = ("Check the pulse value : "); break;
                case DiagnosticActions.FindKindOfIdentifier: stepInDiagnostic = ("Find the identifier mode : "); break;
                case DiagnosticActions.CHeckKindOfIdentifier: stepInDiagnostic = ("Check the identifier mode : "); break;
                case DiagnosticActions.FindSavedHash: stepInDiagnostic = ("Find the saved hash value : "); break;
                case DiagnosticActions.CheckSavedHashCorrect: stepInDiagnostic = ("Check the saved hash value : "); break;
                case DiagnosticActions.FindProxyValues: stepInDiagnostic = ("FInd the proxy values : "); break;
                case DiagnosticActions.CheckProxyValueCorrect: stepInDiagnostic = ("Check the proxy values : "); break;
                case DiagnosticActions.FindNetworkInterfaceUp: stepInDiagnostic = ("FInd the Network interface : "); break;
                case DiagnosticActions.CheckNetWorkInterfaceIpAddress: stepInDiagnostic = ("Check the Network interface Ip Address: "); break;
                case DiagnosticActions.CheckNetworkInterfaceDns: stepInDiagnostic = ("Check the Network interface Dns addresses: "); break;
                case DiagnosticActions.CheckNetworkInterfaceDhcp: stepInDiagnostic = ("Check the Network interface Dhcp addresses : "); break;
                case DiagnosticActions.CheckServerConnection: stepInDiagnostic = ("Check the connection to the remote server : "); break;
                case DiagnosticActions.CheckGoogleDNSPing: stepInDiagnostic = ("Check the internet connection : "); break;
            }
            return stepInDiagnostic;
        }

        // Help method on design
        private string GetMessageBoxQuestion(DiagnosticRepairActions resultFailActionRepair)
        {
            // Gives the lead-in text for each dialog that reacts to a result. A kind without a
            // case yields null, which the callers' concatenations treat as empty.
            string displayMessage = null;
            switch (resultFailActionRepair)
            {
                case DiagnosticRepairActions.StartAgentService: displayMessage = ("Do you want to start the agent service ?  [Admin Rights Required]"); break;
                case DiagnosticRepairActions.StartAgentTray: displayMessage = ("Do you want to start the agent tray ?"); break;
                case DiagnosticRepairActions.ReplaceConfigFile: displayMessage = ("Do you want to try to use the backup configuration file ?"); break;
                case DiagnosticRepairActions.SetDefaultFile: displayMessage = ("Do you want to generate a new configuration file ? [Admin Rights Required]"); break;
                case DiagnosticRepairActions.AddManagerUrlKey: displayMessage = ("Do you want to edit the server URL ? [Admin Rights Required]"); break;
                case DiagnosticRepairActions.AddEnrollmentStateKey: displayMessage = ("Do you want to change the enrollment state ? [Admin Rights Required]"); break;
                case DiagnosticRepairActions.AddIdentityKey: displayMessage = ("Do you want to update the identification mode ? [Admin Rights Required]"); break;
                case DiagnosticRepairActions.DeleteSavedHashKey: displayMessage = ("Do you want to reset the hash value ? [Admin Rights Required]"); break;
                case DiagnosticRepairActions.AddProxyKey: displayMessage = ("Do you want to edit the proxy values ? [Admin Rights Required]"); break;
                case DiagnosticRepairActions.DisplayError: displayMessage = ("The following error has occured : "); break;
                case DiagnosticRepairActions.FAILED: displayMessage = ("The diagnostic tool failed to find a resolution for this issue"); break;  
                case DiagnosticRepairActions.Ignore: displayMessage = ("This checking is not mandatory and therefore this failure can be safely ignored"); break;    
            }
            return displayMessage;
        }

        /// <summary>
        /// Runs the pending manual repair with the panel values. The proxy form passes URL, login
        /// and password in that order; other forms pass only the first box. If actionRepair is
        /// unchanged afterwards, the next two calls make a run whose steps are all skipped; that
        /// run then resets the view and starts a full fresh run. If actionRepair changed, the new
        /// outcome is shown through DisplayResult instead.
        /// </summary>
        private void ValidateFormButton_Click(object sender, EventArgs e)
        {
            HideAndDisableAutoResolver();
            // currentStringResult is set here, because the panel is only shown from
            // LaunchRepairWithParameters after DisplayResult stored the result being repaired.
            var oldRepairState = currentStringResult.actionRepair;
            if (currentStringResult.actionRepair == DiagnosticRepairActions.AddProxyKey)
            {
                currentStringResult.resolutionAction(new[] { FirstTextBox.Text, UserNameBox.Text, passwordBox.Text });
            }
            else
            {
                currentStringResult.resolutionAction(new[] { FirstTextBox.Text });
            }
            if (currentStringResult.actionRepair == oldRepairState)
            {
               StartRestartDiagnostic();
                // restarting the diagnostic
                StartDiagnosticAction();
            }
            else
            {
                DisplayResult(currentStringResult);
            }
        }

        private void StartDiagnosticButton_Click(object sender, EventArgs e)
        {
            // Every click starts from a fresh process with extract disabled, while lines from
            // earlier runs stay in the list.
            SetInitialViewState();
            StartDiagnosticAction();
        }

        private void SendDiagnosticButton_Click(object sender, EventArgs e)
        {
            EndWaitMode();
            if (MessageBox.Show(this, "This extract contains the result of this diagnostic check, and the agent configuration files and logs", "Diagnostic", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                StartWaitMode();
                // The report is every list line in display order, one per line, including lines
                // from earlier runs. CreateReportFile returns the path that is shown to the user.
                StringBuilder report = new StringBuilder();
                foreach (ListViewItem item in DiagResultTestContainer.Items)
                {
                    report.Append(item.Text + Environment.NewLine);
                }
                string path = diagnosticProcess.CreateReportFile(report.ToString());
                EndWaitMode();
                MessageBox.Show("The diagnostic file has been successfully created here :  " + path, "Diagnostic File Export", MessageBoxButtons.OK, MessageBoxIcon.None);
            }
        }

        /// <summary>
        /// Wait mode covers only the restart button and the progress bar. The start and extract
        /// buttons are handled by their callers. The restart button stays disabled while a
        /// restart is still running.
        /// </summary>
        private void EndWaitMode()
        {
            RestartServiceButton.Enabled = !backgroundWorker.IsBusy;
            progressBar.Visible = false;
        }

        private void StartWaitMode()
        {
            // Turning off the restart button keeps RunWorkerAsync from being called again while a
            // run or a restart is under way. The marquee style needs no progress values.
            RestartServiceButton.Enabled = false;
            progressBar.Visible = true;
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        // Worker for service restart
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it must not touch controls. The outcome is reported in
            // RunWorkerCompleted: null once restarted, else the exception recorded now, since a
            // diagnostic run started meanwhile can replace diagnosticProcess and clear
            // CurrentException.
            var process = (DiagnosticToolProcess)e.Argument;
            process.RestartService();
            e.Result = process.ServiceRestarted ? null : DiagnosticToolProcess.CurrentException;
        }

        private void DiagGui_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the whole process as soon as the window closes, including a service restart
            // still running on the worker.
            Environment.Exit(0);
        }

        private void AutoRepairGroupBox_Enter(object sender, EventArgs e)
        {
        }

        private void RestartServiceButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "This action will work only for user with admin privileges", "Restart Agent Service", MessageBoxButtons.OKCancel, MessageBoxIcon.None) == DialogResult.OK)
            {
                StartWaitMode();
                // The current process is handed to the worker as its argument, so the worker keeps
                // that instance even if diagnosticProcess is replaced while it runs.
                backgroundWorker.RunWorkerAsync(diagnosticProcess);
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            EndWaitMode();
            // On failure the message is taken from the exception the worker handed on.
            var exception = (Exception)e.Result;
            string message = exception == null ? "The service has been successfully restarted" : "Failed to restart the agent service : " + Environment.NewLine + exception.Message;
            MessageBox.Show(this, message, "Restart Agent Service", MessageBoxButtons.OK, MessageBoxIcon.None);
        }
    }
}
