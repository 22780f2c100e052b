// Stand-in for the admin server (the maker's remote system, which can't be had here): it serves one
// branch from an XML data file, for RealPromotionsService to log into, sync and send invoices to.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml.Serialization;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;
using BrilaNia.PromocionesPlugin.PromocionesUtils;

namespace AdminServices
{
    /// <summary>
    /// What the stand-in serves: one branch, read from the data file.
    /// </summary>
    public class AdminData
    {
        public long Sucursal;
        public bool EnviaFacturas;
        public int SecurityTimerSeconds;
        public int InvoiceSentTimerSeconds;
        public int TokenLifetimeSeconds;
        public string CurrentVersion;
        public string UpdateAddress;
        public Caja[] Cajas;
        public PromocionesGrupo GrupoPromociones;
        public PromocionesGrupo GrupoComisiones;
        public VariableNegocio[] Variables;
        public TipoEmpleado[] TiposEmpleado;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AdminServicesStub : IAdminServices
    {
        public AdminData Data { get; private set; }
        private readonly string receivedFolder;
        private readonly Dictionary<Guid, DateTime> tokens = new Dictionary<Guid, DateTime>();

        public AdminServicesStub(string dataFile, string receivedFolder)
        {
            using (var reader = File.OpenRead(dataFile))
                Data = (AdminData)new XmlSerializer(typeof(AdminData)).Deserialize(reader);
            this.receivedFolder = receivedFolder;
            Directory.CreateDirectory(receivedFolder);
        }

        /// <summary>
        /// Hosts the stand-in at the address of the client endpoint in the configuration.
        /// </summary>
        public ServiceHost Open()
        {
            var client = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            var host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IAdminServices), new BasicHttpBinding(), client.Endpoints[0].Address);
            host.Open();
            return host;
        }

        public LoginResult Login(string macAddress, string pcName, string username, string password, long sucursal)
        {
            if (sucursal != Data.Sucursal)
                return new LoginResult { IsValid = false };
            var token = Guid.NewGuid();
            lock (tokens)
                tokens[token] = DateTime.Now;
            return new LoginResult { IsValid = true, SecurityToken = token };
        }

        public void Logout(Guid securityToken)
        {
            lock (tokens)
                tokens.Remove(securityToken);
        }

        private void Validate(Guid securityToken)
        {
            DateTime issued;
            lock (tokens)
                if (!tokens.TryGetValue(securityToken, out issued))
                    throw new SecurityTokenInvalidExcepcion().GetFault();
            if (DateTime.Now - issued > TimeSpan.FromSeconds(Data.TokenLifetimeSeconds))
                throw new SecurityTokenExpiredExcepcion().GetFault();
        }

        public PromocionesGrupo GetGrupoPromocionesActivo(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return Data.GrupoPromociones;
        }

        public PromocionesGrupo GetGrupoComisionesActivo(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return Data.GrupoComisiones;
        }

        public Caja[] GetCajasHabilitadas(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return Data.Cajas;
        }

        public VariableNegocio[] GetVariablesSucursal(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return Data.Variables;
        }

        public TipoEmpleado[] GetTiposEmpleadosSucursal(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return Data.TiposEmpleado;
        }

        public bool EmpresaEnviaFacturas(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return Data.EnviaFacturas;
        }

        public TimeSpan GetSecurityTimerInterval(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return TimeSpan.FromSeconds(Data.SecurityTimerSeconds);
        }

        public TimeSpan GetInvoiceSentTimerInterval(Guid securityToken, long sucursal)
        {
            Validate(securityToken);
            return TimeSpan.FromSeconds(Data.InvoiceSentTimerSeconds);
        }

        /// <summary>
        /// Writes the invoice under the folder of received invoices and prints a line.
        /// </summary>
        public void SendInvoice(Guid securityToken, InvoicePrivate invoice, long[] promocionesAplicadas, long sucursal)
        {
            Validate(securityToken);
            string path = Path.Combine(receivedFolder, "Factura_" + Path.GetFileName(invoice.InvoiceNumber) + ".xml");
            using (var writer = File.Create(path))
                new XmlSerializer(typeof(InvoicePrivate)).Serialize(writer, invoice);
            Console.WriteLine("Invoice {0} received from till {1}: total {2}, discount {3}, promotions [{4}]",
                invoice.InvoiceNumber, invoice.IDCaja, invoice.Total, invoice.PromoDiscount, string.Join(", ", promocionesAplicadas ?? new long[0]));
        }

        public string CheckForUpdate(string currentVersion)
        {
            return currentVersion != Data.CurrentVersion ? Data.UpdateAddress : "";
        }
    }
}
