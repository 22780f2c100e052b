namespace BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference {
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="TipoPromocion", Namespace="http://schemas.datacontract.org/2004/07/BrilaNia.PromocionesPlugin.Admin.Services" +
        "")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum TipoPromocion : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DESCUENTO = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        REGALO = 1,
    }
}
