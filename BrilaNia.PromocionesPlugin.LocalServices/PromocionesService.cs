/*
 * Runs as a Windows service that hosts a local WCF endpoint and drives three timers against the
 * admin web service. One timer logs in as a configuration user, refreshes branch settings into
 * static properties and caches them in Security\Data.xml. A second logs in as a separate invoice
 * user and uploads the invoice XML files queued in the Send folder. A third checks for a newer
 * version, downloads its files and hands them to an update script. The branch number is read
 * lazily from the registry before any admin call, and each login token is renewed after an expired
 * or invalid token fault.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using BrilaNia.PromocionesPlugin.PromocionesUtils;
using System.Runtime.Serialization;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text.RegularExpressions;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;
using System.Xml.Serialization;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Timer = System.Threading.Timer;

namespace BrilaNia.PromocionesPlugin.LocalServices
{
    /// <summary>
    /// All state is static, so the timer callbacks and the public static entry points at the bottom
    /// share one copy of the tokens, intervals and cached configuration.
    /// </summary>
    public class PromocionesService : ServiceBase
    {
        /// <summary>
        /// When true, RetrieveSucursal creates a missing registry key, and the interval setters
        /// store new values without rescheduling the timers; SetDevelopmentMode turns it on.
        /// </summary>
        public static bool DEVELOPMENT_MODE = false;
        private static Timer UpdateTimer;
        private static Timer SecurityTimer;
        private static Timer SendFacturasTimer;
        /// <summary>
        /// These hold the periods currently in force; every configuration tick compares them with
        /// the server's values and reschedules the timer when they differ.
        /// </summary>
        private static TimeSpan SecurityTimerInterval;
        private static TimeSpan InvoiceSentTimerInterval;
        private IContainer components = null;
        private static ServiceHost ServiceHost;
        /// <summary>
        /// Null means not logged in. Each callback logs in lazily with its own user and keeps the
        /// token across ticks, and OnStop logs both out.
        /// </summary>
        private static Guid? SecurityToken;
        private static Guid? InvoicesToken;
        /// <summary>
        /// Counts update downloads that have not yet completed; the update script runs only when
        /// this reaches zero with UpdateDownloadFailed still false.
        /// </summary>
        private static int UpdatesDownloadLeft;
        private static bool UpdateDownloadFailed;
        private static string UpdateTempFolder;
        /// <summary>
        /// Maps each queued remote file URL to its local temp path. Entries are removed as their
        /// download starts, and the dictionary doubles as the lock object for the completion
        /// handler.
        /// </summary>
        private static Dictionary<string, string> fileList = new Dictionary<string, string>();
        /// <summary>
        /// Zero means not yet read from the registry; Login refuses to run while it is zero.
        /// </summary>
        private static long sucursal = 0;
        private static AdminServiceReference.PromocionesGrupo grupoPromocionesActivo;
        private static AdminServiceReference.PromocionesGrupo grupoComisionesActivo;
        private static AdminServiceReference.Caja[] cajasActivas;
        private static AdminServiceReference.VariableNegocio[] variablesNegocio;
        private static AdminServiceReference.TipoEmpleado[] tiposEmpleado;
        private static bool empresaEnviaFacturas;

        /// <summary>
        /// Empty arrays let readers see non-null collections before the first refresh or cache load
        /// fills them.
        /// </summary>
        public PromocionesService()
        {
            CajasActivas = new Caja[0];
            VariablesNegocio = new VariableNegocio[0];
            TiposEmpleado = new TipoEmpleado[0];
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "RealPromotionsService";
        }


        #region Public Properties

        public static long Sucursal
        {
            get { return sucursal; }
            private set { sucursal = value; }
        }

        public static AdminServiceReference.PromocionesGrupo GrupoPromocionesActivo
        {
            get { return grupoPromocionesActivo; }
            private set { grupoPromocionesActivo = value; }
        }

        public static AdminServiceReference.PromocionesGrupo GrupoComisionesActivo
        {
            get { return grupoComisionesActivo; }
            private set { grupoComisionesActivo = value; }
        }

        public static AdminServiceReference.Caja[] CajasActivas
        {
            get { return cajasActivas; }
            private set { cajasActivas = value; }
        }

        public static AdminServiceReference.VariableNegocio[] VariablesNegocio
        {
            get { return variablesNegocio; }
            private set { variablesNegocio = value; }
        }

        public static AdminServiceReference.TipoEmpleado[] TiposEmpleado
        {
            get { return tiposEmpleado; }
            private set { tiposEmpleado = value; }
        }

        public static bool EmpresaEnviaFacturas
        {
            get { return empresaEnviaFacturas; }
            private set { empresaEnviaFacturas = value; }
        }

        #endregion

        /// <summary>
        /// The order is: ensure the Send queue folder exists, open the WCF host, start the timers,
        /// then load cached configuration. Any exception is logged and swallowed, so the service
        /// still counts as started. If opening the host throws, the timers never start and the
        /// cache is not loaded.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                LogHelper.Log("Staring Promociones Service");

                //Si el directorio donde se guardan las facturas no existe, lo creo
                if (!Directory.Exists(Util.GetApplicationPath() + "Send\\"))
                    Directory.CreateDirectory(Util.GetApplicationPath() + "Send\\");

                // The endpoint is added below with an empty relative address, so it is served at
                // this base address.
                var url = new Uri("http://localhost:8080/Services/ClientServices");
                ServiceHost = new ServiceHost(typeof (PromocionesServices), url);

                // A metadata behavior that already exists from configuration is reused rather than
                // duplicated, and HTTP GET publishing of metadata is turned on either way.
                var metadataBehavior = ServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                if (metadataBehavior == null)
                {
                    metadataBehavior = new ServiceMetadataBehavior {HttpGetEnabled = true};
                    ServiceHost.Description.Behaviors.Add(metadataBehavior);
                }
                else
                {
                    metadataBehavior.HttpGetEnabled = true;
                }

                // With this behavior, callers receive exception details inside the faults returned
                // by the hosted service.
                var debugBehavior = ServiceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (debugBehavior == null)
                {
                    debugBehavior = new ServiceDebugBehavior();
                    debugBehavior.IncludeExceptionDetailInFaults = true;
                    ServiceHost.Description.Behaviors.Add(debugBehavior);
                }
                else
                {
                    debugBehavior.IncludeExceptionDetailInFaults = true;
                }

                // SecurityMode.None gives the endpoint neither transport nor message security.
                ServiceHost.AddServiceEndpoint(typeof (IPromocionesServices), new WSHttpBinding(SecurityMode.None), "");

                ServiceHost.Open();
                // The first configuration tick fires 10 seconds later, and meanwhile the cache
                // read below fills the properties with the last values saved.
                StartTimers();

                var serializer = new DataContractSerializer(typeof (SecuritySerializedData));
                var path = Path.Combine(Util.GetApplicationPath("Security"), "Data.xml");

                // This is the snapshot SecurityTimer_Callback writes after each successful
                // refresh. If the file holds another type, data is null and the
                // NullReferenceException is logged by the catch.
                if (File.Exists(path))
                {
                    using (var reader = new FileStream(path, FileMode.Open))
                    {
                        var data = serializer.ReadObject(reader) as SecuritySerializedData;
                        reader.Close();

                        CajasActivas = data.CajasActivas;
                        GrupoPromocionesActivo = data.GrupoPromocionesActivo;
                        GrupoComisionesActivo = data.GrupoComisionesActivo;
                        VariablesNegocio = data.VariablesNegocio;
                        TiposEmpleado = data.TiposEmpleado;
                        EmpresaEnviaFacturas = data.EmprsaEnviaFacturas;
                    }
                }

                LogHelper.Log("Promociones Service has Started Successfully");
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex);
            }
        }

        /// <summary>
        /// The first ticks are due after 10 seconds (configuration), 30 seconds (invoices) and 1
        /// minute (updates). Their periods are 1 minute, 1 minute and 30 minutes, and the first two
        /// may later be replaced by server values.
        /// </summary>
        private void StartTimers()
        {
            SecurityTimerInterval = TimeSpan.FromMinutes(1);
            InvoiceSentTimerInterval = TimeSpan.FromMinutes(1);
            SecurityTimer = new Timer(SecurityTimer_Callback, null, TimeSpan.FromSeconds(10), SecurityTimerInterval);
            SendFacturasTimer = new Timer(SendFacturasTimer_Callback, null, TimeSpan.FromSeconds(30), InvoiceSentTimerInterval);
            UpdateTimer = new Timer(UpdateTimer_Callback, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(30));
        }

        /// <summary>
        /// The host closes and the timers stop before logging out. Both tokens are cleared
        /// afterwards, so a later start logs in afresh.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                LogHelper.Log("Stopping Promociones Service");

                if (ServiceHost != null)
                    ServiceHost.Close();
                if (SecurityTimer != null)
                    SecurityTimer.Dispose();
                if (SendFacturasTimer != null)
                    SendFacturasTimer.Dispose();

                using (var serviceClient = CreateServicesClient())
                {
                    if (SecurityToken.HasValue)
                        serviceClient.Logout(SecurityToken.Value);
                    if (InvoicesToken.HasValue)
                        serviceClient.Logout(InvoicesToken.Value);
                    SecurityToken = InvoicesToken = null;
                }

                LogHelper.Log("Promociones Service has Stopped Successfully");
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex);
            }
        }

        #region Client Methods

        /// <summary>
        /// Chooses the configuration user by default and the invoice user when securityUser is
        /// false. The call also sends the machine's MAC address, PC name, the password passed
        /// through Util.EncryptMD5String, and the branch number.
        /// </summary>
        private static AdminServiceReference.LoginResult Login(AdminServiceReference.AdminServicesClient serviceClient, bool securityUser = true)
        {
            var username = securityUser ? "windowsservicesecurity" : "windowsserviceinvoices";
            if (Sucursal == 0)
                throw new FaultException("Sucursal no definida. Revise la configuración del registro de windows");
            return serviceClient.Login(Util.GetMACAddress(), Util.GetPCName(), username, Util.EncryptMD5String("YOUR_SERVICE_PASSWORD"), Sucursal);
        }

        /// <summary>
        /// Makes sure the branch number is known, logs in if no token is held, then fetches six
        /// configuration values in sequence, syncs both timer intervals and writes the cache. If
        /// the login is rejected, the tick ends with nothing changed. If a fetch throws partway,
        /// the properties already fetched keep their new values but the cache is not rewritten.
        /// </summary>
        private static void SecurityTimer_Callback(object state)
        {
            AdminServiceReference.AdminServicesClient serviceClient = null;
            AdminServiceReference.LoginResult loginResult = null;
            try
            {
                if (Sucursal == 0)
                {
                    if (!RetrieveSucursal())
                        return;
                }

                serviceClient = CreateServicesClient();
                using (serviceClient)
                {
                    if (!SecurityToken.HasValue)
                    {
                        loginResult = Login(serviceClient);
                        if (!loginResult.IsValid) return;
                        SecurityToken = loginResult.SecurityToken;
                    }

                    GrupoPromocionesActivo = serviceClient.GetGrupoPromocionesActivo(SecurityToken.Value, Sucursal);
                    GrupoComisionesActivo = serviceClient.GetGrupoComisionesActivo(SecurityToken.Value, Sucursal);
                    CajasActivas = serviceClient.GetCajasHabilitadas(SecurityToken.Value, Sucursal);
                    VariablesNegocio = serviceClient.GetVariablesSucursal(SecurityToken.Value, Sucursal);
                    TiposEmpleado = serviceClient.GetTiposEmpleadosSucursal(SecurityToken.Value, Sucursal);
                    EmpresaEnviaFacturas = serviceClient.EmpresaEnviaFacturas(SecurityToken.Value, Sucursal);

                    var securityTimerInterval = serviceClient.GetSecurityTimerInterval(SecurityToken.Value, Sucursal);
                    // For example, if the server returns 5 minutes while the timer runs every 1
                    // minute, the timer is rescheduled with a 10-second due time and a 5-minute
                    // period.
                    if (securityTimerInterval.TotalSeconds != SecurityTimerInterval.TotalSeconds)
                        ChangeSecurityTimerInterval(securityTimerInterval);

                    var invoiceSentTimerInterval = serviceClient.GetInvoiceSentTimerInterval(SecurityToken.Value, Sucursal);
                    if (invoiceSentTimerInterval.TotalSeconds != InvoiceSentTimerInterval.TotalSeconds)
                        ChangeInvoiceSentTimerInterval(invoiceSentTimerInterval);

                    // The snapshot is written only after every fetch succeeded, and
                    // FileMode.Create replaces the previous file.
                    var serializedData = new SecuritySerializedData
                        {
                            CajasActivas = CajasActivas,
                            GrupoPromocionesActivo = GrupoPromocionesActivo,
                            GrupoComisionesActivo = GrupoComisionesActivo,
                            VariablesNegocio = VariablesNegocio,
                            TiposEmpleado = TiposEmpleado,
                            EmprsaEnviaFacturas = EmpresaEnviaFacturas
                        };

                    var path = Path.Combine(Util.GetApplicationPath("Security"), "Data.xml");

                    var serializer = new DataContractSerializer(typeof (SecuritySerializedData));
                    using (var writer = new FileStream(path, FileMode.Create))
                    {
                        serializer.WriteObject(writer, serializedData);
                        writer.Close();
                    }
                }
            }
            catch (FaultException<SecurityTokenExpiredExcepcion> ex)
            {
                try
                {
                    serviceClient = CreateServicesClient();
                    using (serviceClient)
                    {
                        Debug.Assert(SecurityToken != null, "SecurityToken != null");
                        serviceClient.Logout(SecurityToken.Value);

                        loginResult = Login(serviceClient);
                        if (!loginResult.IsValid) return;

                        SecurityToken = loginResult.SecurityToken;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log(e);
                }
                LogHelper.Log(ex);
            }
            catch (FaultException<SecurityTokenInvalidExcepcion> ex)
            {
                try
                {
                    serviceClient = CreateServicesClient();
                    using (serviceClient)
                    {
                        serviceClient.Logout(SecurityToken.Value);

                        loginResult = Login(serviceClient);
                        if (!loginResult.IsValid) return;

                        SecurityToken = loginResult.SecurityToken;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log(e);
                }
                LogHelper.Log(ex);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "SecurityTimer Unhandled Exception:");
            }
        }

        /// <summary>
        /// The queued files are listed before logging in. Each file is deserialized, sent and
        /// deleted only after SendInvoice returns. A failure stops the loop, so that file and the
        /// ones after it stay for the next tick, while the files already sent are gone. With an
        /// empty folder it still logs in if no token is held.
        /// </summary>
        private static void SendFacturasTimer_Callback(object state)
        {
            string[] files;
            AdminServiceReference.AdminServicesClient serviceClient = null;
            AdminServiceReference.LoginResult loginResult = null;
            try
            {
                if (Sucursal == 0)
                {
                    if (!RetrieveSucursal())
                        return;
                }

                files = Directory.GetFiles(Util.GetApplicationPath() + "Send\\", "*.xml");
                serviceClient = CreateServicesClient();
                using (serviceClient)
                {
                    if (!InvoicesToken.HasValue)
                    {
                        loginResult = Login(serviceClient, false);
                        if (!loginResult.IsValid) return;
                        InvoicesToken = loginResult.SecurityToken;
                    }

                    var serializer = new XmlSerializer(typeof (InvoicePrivate));
                    foreach (var file in files)
                    {
                        InvoicePrivate invoice;
                        // The reader is closed before sending, so the file is not held open when
                        // File.Delete runs.
                        using (var reader = new StreamReader(file))
                            invoice = serializer.Deserialize(reader) as InvoicePrivate;
                        serviceClient.SendInvoice(InvoicesToken.Value, invoice, invoice.PromocionesAplicadasList, Sucursal);
                        File.Delete(file);
                    }
                }
            }
            catch (FaultException<SecurityTokenExpiredExcepcion> ex)
            {
                try
                {
                    serviceClient = CreateServicesClient();
                    using (serviceClient)
                    {
                        serviceClient.Logout(InvoicesToken.Value);

                        loginResult = Login(serviceClient, false);
                        if (!loginResult.IsValid) return;

                        InvoicesToken = loginResult.SecurityToken;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log(e);
                }
                LogHelper.Log(ex);
            }
            catch (FaultException<SecurityTokenInvalidExcepcion> ex)
            {
                try
                {
                    serviceClient = CreateServicesClient();
                    using (serviceClient)
                    {
                        serviceClient.Logout(InvoicesToken.Value);

                        loginResult = Login(serviceClient, false);
                        if (!loginResult.IsValid) return;

                        InvoicesToken = loginResult.SecurityToken;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log(e);
                }
                LogHelper.Log(ex);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex);
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// GetEntryAssembly can be null when the code is not running from a managed entry point, so
        /// the version check is skipped in that case. CheckForUpdate is given the running version
        /// and returns a download folder URL, or an empty string when no update applies.
        /// </summary>
        private static void UpdateTimer_Callback(object state)
        {
            try
            {
                if (Assembly.GetEntryAssembly() == null)
                    return;

                var currentVersion = Assembly.GetEntryAssembly().GetName().Version;
                using (var client = CreateServicesClient())
                {
                    var newVersionURL = client.CheckForUpdate(currentVersion.ToString());
                    if (!String.IsNullOrWhiteSpace(newVersionURL))
                    {
                        LogHelper.Log(String.Format("Updating Real Promotions Service Version (actual v.{0}) ==> {1}", currentVersion, newVersionURL));
                        // A trailing slash is added so that appending a file name such as
                        // Service.exe yields the folder URL followed by Service.exe.
                        if (!newVersionURL.EndsWith("/"))
                            newVersionURL += "/";
                        var fileNames = GetUpdateFileNames(newVersionURL);

                        if (fileNames.Any())
                        {
                            // The temp folder is emptied first so that files from an earlier
                            // attempt are not handed to the update script.
                            UpdateTempFolder = Util.GetApplicationPath() + "AppTemp\\";
                            ClearFolderOrCreate(UpdateTempFolder);
                            // The counter and failure flag are reset before any download starts,
                            // because completions decrement the counter from other threads.
                            UpdatesDownloadLeft = fileNames.Count();
                            UpdateDownloadFailed = false;

                            // Dictionary.Add throws if a URL is already queued. The catch below
                            // logs the exception, and no download starts in that tick.
                            foreach (var fileName in fileNames)
                                fileList.Add(newVersionURL + fileName, UpdateTempFolder + fileName);

                            // At most three downloads run at once. With 5 files, three start here,
                            // the first two completions start the remaining two, and the counter
                            // reaches zero on the fifth completion.
                            var count = fileList.Count >= 3 ? 3 : fileList.Count;
                            lock (fileList)
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    // First() returns a different entry on each pass because
                                    // InitiateDownload removes the entry it starts.
                                    var item = fileList.First();
                                    InitiateDownload(item.Key, item.Value,
                                                     FileDownloadCompleted,
                                                     item.Key);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex);
            }
        }

        /// <summary>
        /// The caller passes the URL as userToken, so the Remove call dequeues exactly the entry
        /// being started. The download runs asynchronously, and the completion handler disposes the
        /// WebClient.
        /// </summary>
        private static void InitiateDownload(string RemoteAddress, string LocalFile, AsyncCompletedEventHandler FileCompletedCallback, object userToken)
        {
            fileList.Remove(userToken.ToString());
            var webClient = new WebClient();
            webClient.DownloadFileCompleted += FileCompletedCallback;
            webClient.DownloadFileAsync(new Uri(RemoteAddress), LocalFile, userToken);
        }

        /// <summary>
        /// Runs on a WebClient completion thread under the fileList lock. A failed file sets the
        /// failure flag, but counting continues and the remaining queued files still download. Once
        /// the counter hits zero with no failure, UpdateService.bat is started from the service's
        /// own folder. Its two quoted arguments are the temp folder and that folder.
        /// </summary>
        private static void FileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            lock (fileList)
            {
                if (e.Error != null)
                {
                    UpdateDownloadFailed = true;
                    LogHelper.Log(
                        String.Format("Error al actualizar el archivo {0}: {1}\n\t{2}", e.UserState, e.Error.Message,
                                      e.Error.StackTrace));
                }
                UpdatesDownloadLeft--;
                if (fileList.Count > 0)
                    InitiateDownload(fileList.First().Key, fileList.First().Value, FileDownloadCompleted,
                                     fileList.First().Key);

                if (UpdatesDownloadLeft == 0 && !UpdateDownloadFailed)
                {
                    var FullPathToService = Assembly.GetExecutingAssembly().Location;
                    var file = new FileInfo(FullPathToService);
                    var batchPath = file.DirectoryName;
                    var param = "\"" + UpdateTempFolder + "\" \"" + batchPath + "\"";
                    Process.Start(batchPath + "\\UpdateService.bat",  param);
                }
            }

            ((IDisposable) sender).Dispose();
        }

        #endregion

        #region Private

        /// <summary>
        /// Looks for the product key under SOFTWARE first and then under the Wow6432Node path. In
        /// development mode a missing key is created with SUCURSAL set to 0, which returns true but
        /// leaves Sucursal at 0, so Login then throws. A missing SUCURSAL value makes ToString
        /// throw, and a non-numeric value makes Parse throw; both are logged and return false. The
        /// key is closed in every case.
        /// </summary>
        private static bool RetrieveSucursal()
        {
            LogHelper.Log("Retrieving Registry Key 'SUCURSAL'");
            RegistryKey Key = null;
            try
            {
                Key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\BrilaNia\RealPromotions");

                if (Key == null)
                    Key = Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Wow6432Node\BrilaNia\RealPromotions");

                if (Key == null && DEVELOPMENT_MODE)
                {
                    Key = Registry.LocalMachine.CreateSubKey(
                        @"SOFTWARE\Wow6432Node\BrilaNia\RealPromotions");
                    Key.SetValue("SUCURSAL", 0);
                }

                if (Key == null)
                {
                    LogHelper.Log(
                        new Exception(
                            "Registry Key 'SUCURSAL' not found. Please reinstall the 'Promotions Service'."));
                    return false;
                }

                string value = Key.GetValue("SUCURSAL").ToString();
                Sucursal = Int64.Parse(value);
                LogHelper.Log("Registry Key 'SUCURSAL' Retrieved Successfully");
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex);
                return false;
            }
            finally
            {
                try
                {
                    if (Key != null)
                        Key.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs at most once per process because the flag is set before any work, so a failed
        /// attempt is not retried by a second call. It fetches the same six values as the
        /// configuration timer with a fresh login. It stores no token, writes no cache and does not
        /// sync intervals.
        /// </summary>
        public static void SetDevelopmentMode()
        {
            if (DEVELOPMENT_MODE) return;
            DEVELOPMENT_MODE = true;
            AdminServiceReference.AdminServicesClient serviceClient = null;
            try
            {
                if (Sucursal == 0)
                {
                    if (!RetrieveSucursal())
                        return;
                }

                serviceClient = CreateServicesClient();
                var loginResult = Login(serviceClient);

                GrupoPromocionesActivo = serviceClient.GetGrupoPromocionesActivo(loginResult.SecurityToken, Sucursal);
                GrupoComisionesActivo = serviceClient.GetGrupoComisionesActivo(loginResult.SecurityToken, Sucursal);
                CajasActivas = serviceClient.GetCajasHabilitadas(loginResult.SecurityToken, Sucursal);
                VariablesNegocio = serviceClient.GetVariablesSucursal(loginResult.SecurityToken, Sucursal);
                TiposEmpleado = serviceClient.GetTiposEmpleadosSucursal(loginResult.SecurityToken, Sucursal);
                EmpresaEnviaFacturas = serviceClient.EmpresaEnviaFacturas(loginResult.SecurityToken, Sucursal);
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex);
            }
            finally
            {
                try
                {
                    if (serviceClient != null)
                        serviceClient.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Outside development mode StartTimers must already have run, since the timer is
        /// rescheduled with a 10-second due time and the new period.
        /// </summary>
        public static void ChangeSecurityTimerInterval(TimeSpan interval)
        {
            SecurityTimerInterval = interval;
            if (!DEVELOPMENT_MODE)
                SecurityTimer.Change(TimeSpan.FromSeconds(10), SecurityTimerInterval);
        }

        /// <summary>
        /// Same contract as ChangeSecurityTimerInterval, applied to the invoice upload timer.
        /// </summary>
        public static void ChangeInvoiceSentTimerInterval(TimeSpan interval)
        {
            InvoiceSentTimerInterval = interval;
            if (!DEVELOPMENT_MODE)
                SendFacturasTimer.Change(TimeSpan.FromSeconds(10), InvoiceSentTimerInterval);
        }

        /// <summary>
        /// Downloads the update folder's listing page and takes the link text of every anchor. It
        /// keeps names ending in DLL, EXE or BAT in any letter case. For example, an anchor whose
        /// text is " Service.exe " yields "Service.exe" after trimming.
        /// </summary>
        private static IEnumerable<String> GetUpdateFileNames(String url)
        {
            var content = string.Empty;
            using (var client = new WebClient())
            {
                content = client.DownloadString(url);
            }

            var fileNames = new List<string>();
            var hrefRegex = new Regex("<a href=\".*?\">(?<name>.*?)</a>", RegexOptions.IgnoreCase);
            foreach (Match href in hrefRegex.Matches(content))
            {
                // Group 1 is the named group "name", because the pattern has no unnamed capture
                // groups to number ahead of it.
                var trimmed = href.Groups[1].Value.Trim();
                if (trimmed.ToUpper().EndsWith("DLL") || trimmed.ToUpper().EndsWith("EXE") ||
                    trimmed.ToUpper().EndsWith("BAT"))
                    if (!string.IsNullOrWhiteSpace(trimmed))
                        fileNames.Add(trimmed);
            }
            return fileNames;
        }

        /// <summary>
        /// Read-only flags are cleared before deleting because deleting a read-only file throws.
        /// Subfolders are removed recursively, and every path ends with a two-second pause.
        /// </summary>
        private static void ClearFolderOrCreate(string folderName)
        {
            var directory = new DirectoryInfo(folderName);

            if (directory.Exists)
            {
                foreach (var file in directory.GetFiles())
                {
                    file.IsReadOnly = false;
                    file.Delete();
                }

                foreach (var subDirectory in directory.GetDirectories())
                    subDirectory.Delete(true);
            }
            else
            {
                Directory.CreateDirectory(folderName);
            }

            Thread.Sleep(TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// A new client is created for each use with its default configured endpoint, and callers
        /// dispose or close it.
        /// </summary>
        private static AdminServiceReference.AdminServicesClient CreateServicesClient()
        {
            return new AdminServiceReference.AdminServicesClient();
        }

        #endregion

        /// <summary>
        /// Runs one configuration refresh synchronously on the caller's thread, with the same
        /// login, fetch and cache steps as a timer tick.
        /// </summary>
        public static void DownloadConfiguration()
        {
            SecurityTimer_Callback(null);
        }

        /// <summary>
        /// Runs one invoice upload pass synchronously on the caller's thread, exactly as a timer
        /// tick would.
        /// </summary>
        public static void SendInvoices()
        {
            SendFacturasTimer_Callback(null);
        }
    }
}
