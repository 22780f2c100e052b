using System;
using System.Runtime.Serialization;

namespace Brilania.PromocionesCommons
{
    /// <summary>
    /// Factura que el punto de venta envía para analizar, confirmar o comisionar.
    /// </summary>
    [DataContract]
    public class Invoice
    {
        [DataMember]
        public string InvoiceNumber { get; set; }
        [DataMember]
        public long BranchID { get; set; }
        [DataMember]
        public string Client { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string SellerID { get; set; }
        [DataMember]
        public decimal Total { get; set; }
        [DataMember]
        public InvoiceArticle[] Items { get; set; }
    }

    /// <summary>
    /// Una línea de la factura es una unidad de un artículo.
    /// </summary>
    [DataContract]
    public class InvoiceArticle
    {
        [DataMember]
        public long InvoiceArticleID { get; set; }
        [DataMember]
        public string ArticleCode { get; set; }
        [DataMember]
        public bool IsReturnItem { get; set; }
        [DataMember]
        public decimal ItemUnitPrice { get; set; }
    }

    /// <summary>
    /// Acción que el punto de venta aplica por una promoción.
    /// </summary>
    [DataContract]
    public class PromoAction
    {
        [DataMember]
        public long PromoID { get; set; }
        [DataMember]
        public PromoActionsEnum Action { get; set; }
        [DataMember]
        public decimal Discount { get; set; }
        [DataMember]
        public bool ShowMessage { get; set; }
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract]
    public enum PromoActionsEnum
    {
        [EnumMember]
        DISCOUNT,
        [EnumMember]
        GIFT
    }
}
