/*
 * Runs the promotions service in-process against an AdminServicesStub and calls it over WCF, as a
 * till would. ServiceFixture sets the branch in the registry, serves SampleData.xml, empties the
 * Send folder, deletes the cached Data.xml, starts the service and forces one configuration load.
 * All tests in the class share that one service, the stub's data and the Send folder. Tests that
 * restart the service or change the stub data leave it usable for the others, and serial execution
 * keeps them from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using AdminServices;
using BrilaNia.PromocionesPlugin.LocalServices;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;
using BrilaNia.PromocionesPlugin.PromocionesUtils;
using Brilania.PromocionesCommons;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The service started as the service control manager starts it, against the admin server's
/// stand-in serving the sample data, and called over WCF as the point of sale calls it.
/// </summary>
public class ServiceFixture : IDisposable
{
    /// <summary>
    /// Exposes the protected OnStart and OnStop so the service can run without the service control
    /// manager.
    /// </summary>
    public class Servicio : PromocionesService
    {
        public void Start() { OnStart(null); }
        public new void Stop() { OnStop(); }
    }

    /// <summary>
    /// Confirmed invoices are queued here as Factura_&lt;number&gt;.xml until they are sent.
    /// </summary>
    public static readonly string SendFolder = Util.GetApplicationPath() + "Send\\";
    public static readonly string DataXml = Path.Combine(Util.GetApplicationPath("Security"), "Data.xml");
    /// <summary>
    /// A new folder for each fixture, so uploads from earlier runs cannot satisfy the upload test.
    /// </summary>
    public readonly string Received = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    public readonly AdminServicesStub Stub;
    public Servicio Service;
    private readonly ServiceHost host;

    public ServiceFixture()
    {
        // Writing under HKEY_LOCAL_MACHINE needs an elevated process. The branch value 1 matches
        // BranchID in the test invoices.
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\BrilaNia\RealPromotions", "SUCURSAL", "1");
        Stub = new AdminServicesStub(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData.xml"), Received);
        host = Stub.Open();
        Directory.CreateDirectory(SendFolder);
        // Starting with an empty queue and no cached Data.xml makes the first sync come from the
        // stub.
        foreach (var file in Directory.GetFiles(SendFolder))
            File.Delete(file);
        File.Delete(DataXml);
        Service = new Servicio();
        Service.Start();
        // Loads the configuration before any test runs.
        Client().ForceRefreshConfiguration();
    }

    public IPromocionesServices Client()
    {
        return new ChannelFactory<IPromocionesServices>(new WSHttpBinding(SecurityMode.None), "http://localhost:8080/Services/ClientServices").CreateChannel();
    }

    public void Dispose()
    {
        // The service stops before the stub host closes, so no sync or upload is left talking to a
        // closed host.
        Service.Stop();
        host.Close();
    }
}

public class ServiceTests : IClassFixture<ServiceFixture>
{
    private readonly ServiceFixture fixture;
    private readonly IPromocionesServices client;

    public ServiceTests(ServiceFixture fixture)
    {
        this.fixture = fixture;
        client = fixture.Client();
    }

    private static Invoice Factura(string number, decimal total, params string[] articles)
    {
        // Splits the total evenly over the articles, so 250 over three articles gives each a unit
        // price of about 83.33. Article IDs count from 1.
        return new Invoice
        {
            InvoiceNumber = number, BranchID = 1, Client = "Ana", Date = new DateTime(2024, 3, 9), SellerID = "V1", Total = total,
            Items = articles.Select((a, i) => new InvoiceArticle { InvoiceArticleID = i + 1, ArticleCode = a, ItemUnitPrice = total / articles.Length }).ToArray()
        };
    }

    [Fact]
    public void SyncWritesDataXmlThatAStartReadsBack()
    {
        Assert.Contains(">C02<", File.ReadAllText(ServiceFixture.DataXml));
        // The service is stopped, and the cached file is edited to rename till C02. After a
        // restart, C09 answering shows that Start reads Data.xml. The restarted instance replaces
        // fixture.Service, so Dispose stops the right one.
        fixture.Service.Stop();
        File.WriteAllText(ServiceFixture.DataXml, File.ReadAllText(ServiceFixture.DataXml).Replace(">C02<", ">C09<"));
        fixture.Service = new ServiceFixture.Servicio();
        fixture.Service.Start();
        Assert.Equal(4, client.GetActivePromotions("C09").Length);

        // With development mode set, the test expects C02 to answer even though the file loaded at
        // start no longer names it. The following refresh rewrites the file from the stub.
        PromocionesService.SetDevelopmentMode();
        Assert.Equal(4, client.GetActivePromotions("C02").Length);
        client.ForceRefreshConfiguration();
        Assert.Contains(">C02<", File.ReadAllText(ServiceFixture.DataXml));
    }

    [Fact]
    public void GetActivePromotionsOfAnEnabledTill()
    {
        // Till codes are matched without regard to case, and promotions come back in this order
        // rather than by ID.
        Assert.Equal(new long[] { 4, 3, 1, 2 }, client.GetActivePromotions("c01").Select(p => p.IDPromocion));
    }

    [Fact]
    public void AnalizeInvoiceFollowsOrderDisablingAndMessages()
    {
        var big = client.AnalizeInvoice(Factura("1", 250, "ZAP01", "ZAP01", "MED01"), new long[0], "C01");
        Assert.Equal(new long[] { 1, 2 }, big.Select(a => a.PromoID));
        Assert.Equal(PromoActionsEnum.DISCOUNT, big[0].Action);
        // 10% of the 250 total gives 25.
        Assert.Equal(25m, big[0].Discount);
        Assert.Equal("Descuento del 10% por compra mayor al mínimo", big[0].Message);
        Assert.Equal(PromoActionsEnum.GIFT, big[1].Action);
        Assert.Equal("Regalo: un par de medias", big[1].Message);

        var excluded = client.AnalizeInvoice(Factura("1", 250, "ZAP01", "ZAP01", "MED01"), new long[] { 1 }, "C01");
        // Excluding promotion 1 lets promotion 3 apply, so the excluded ID also changes which
        // others qualify.
        Assert.Equal(new long[] { 2, 3 }, excluded.Select(a => a.PromoID));

        var small = client.AnalizeInvoice(Factura("2", 150, "ZAP01", "ZAP02", "MED01"), new long[0], "C02").Single();
        Assert.Equal(3, small.PromoID);
        Assert.Equal(5m, small.Discount);
        Assert.False(small.ShowMessage);
        // A promotion can apply silently: no message flag and no text.
        Assert.Null(small.Message);
    }

    [Fact]
    public void ConfirmInvoiceQueuesADiscountedInvoiceOnce()
    {
        var invoice = Factura("C-1", 250, "ZAP01", "MED01");
        Assert.Equal(25m, client.ConfirmInvoice(invoice, new long[] { 7 }, "C02").Single().Discount);

        InvoicePrivate queued;
        using (var reader = File.OpenRead(ServiceFixture.SendFolder + "Factura_C-1.xml"))
            queued = (InvoicePrivate)new XmlSerializer(typeof(InvoicePrivate)).Deserialize(reader);
        Assert.Equal(12, queued.IDCaja);
        Assert.Equal(5, queued.IDEmpresa);
        Assert.Equal(25d, queued.PromoDiscount);
        Assert.Equal(new long[] { 1 }, queued.PromocionesAplicadasList);
        Assert.Equal(new long[] { 7 }, queued.PromocionesNOAplicadas);
        Assert.Equal(2, queued.Items.Length);

        // Confirming a number whose file is still waiting in Send is refused as a business fault.
        var fault = Assert.Throws<FaultException<BusinessAppExcepcion>>(() => client.ConfirmInvoice(invoice, new long[0], "C02"));
        Assert.Contains("pending", fault.Detail.Message);

        var gift = client.ConfirmInvoice(Factura("G-1", 80, "ZAP01", "ZAP01"), new long[0], "C01");
        Assert.Equal(PromoActionsEnum.GIFT, gift.Single().Action);
        // A confirmation that only yields a gift queues no file.
        Assert.False(File.Exists(ServiceFixture.SendFolder + "Factura_G-1.xml"));
    }

    [Fact]
    public void CalculateComissionByEmployeeType()
    {
        // The employee type is matched without regard to case. VEND earns 2%: 250 gives 5 and 100
        // gives 2. ENC earns 1 on 250, and a zero total gives zero.
        Assert.Equal(5d, client.CalculateComission(Factura("3", 250, "A"), "vend", "C01"));
        Assert.Equal(2d, client.CalculateComission(Factura("3", 100, "A"), "VEND", "C01"));
        Assert.Equal(1d, client.CalculateComission(Factura("3", 250, "A"), "ENC", "C01"));
        Assert.Equal(0d, client.CalculateComission(Factura("3", 0, "A"), "ENC", "C01"));
    }

    [Fact]
    public void UploadEmptiesSendIntoTheStandIn()
    {
        client.ConfirmInvoice(Factura("U-1", 300, "ZAP01"), new long[0], "C01");
        Assert.True(File.Exists(ServiceFixture.SendFolder + "Factura_U-1.xml"));

        // Sending empties the queue and leaves each file in the stub's received folder.
        client.ForceSendInvoices();

        Assert.Empty(Directory.GetFiles(ServiceFixture.SendFolder));
        Assert.True(File.Exists(Path.Combine(fixture.Received, "Factura_U-1.xml")));
    }

    [Fact]
    public void UnknownTillAndInvoiceNumbersLeavingSendAreRefused()
    {
        var unknown = Assert.Throws<FaultException<UnhandledAppExcepcion>>(() => client.AnalizeInvoice(Factura("4", 10, "A"), new long[0], "X99"));
        Assert.Contains("X99", unknown.Detail.Message);

        // A number containing ../ would place the file outside Send, so it is refused before
        // anything is written.
        var leaving = Assert.Throws<FaultException<BusinessAppExcepcion>>(() => client.ConfirmInvoice(Factura("../../../fuera", 300, "A"), new long[0], "C01"));
        Assert.Contains("is not valid", leaving.Detail.Message);
    }

    [Fact]
    public void ExpiredTokenIsMetByANewLogin()
    {
        var cajas = fixture.Stub.Data.Cajas;
        try
        {
            // A two-second token and a 2.5-second wait make the stored token expire. The till
            // added here can only appear after a refresh that logs in again.
            fixture.Stub.Data.TokenLifetimeSeconds = 2;
            fixture.Stub.Data.Cajas = cajas.Concat(new[] { new Caja { IDCaja = 13, Codigo = "C03", Sucursal = cajas[0].Sucursal } }).ToArray();
            Thread.Sleep(2500);

            // Two refreshes are made, and the test expects the new till to be known after them.
            client.ForceRefreshConfiguration();
            client.ForceRefreshConfiguration();
            Assert.Equal(4, client.GetActivePromotions("C03").Length);
        }
        finally
        {
            // Restores the lifetime and tills and reloads, so later tests see the original data.
            fixture.Stub.Data.TokenLifetimeSeconds = 3600;
            fixture.Stub.Data.Cajas = cajas;
            client.ForceRefreshConfiguration();
        }
    }

    [Fact]
    public void SelfUpdateTakesEachLinkOfAListingLine()
    {
        var listing = Path.GetTempFileName();
        File.WriteAllText(listing, "<a href=\"New.dll\">New.dll</a><br><a href=\"notes.txt\">notes.txt</a><br><a href=\"UpdateService.bat\">UpdateService.bat</a>");
        // The method is private and static, so it is reached through reflection. Given the listing
        // as a file URI, it is expected to return the linked .dll and .bat names and to skip
        // notes.txt.
        var getUpdateFileNames = typeof(PromocionesService).GetMethod("GetUpdateFileNames", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.Equal(new[] { "New.dll", "UpdateService.bat" }, (IEnumerable<string>)getUpdateFileNames.Invoke(null, new object[] { new Uri(listing).AbsoluteUri }));
    }
}
