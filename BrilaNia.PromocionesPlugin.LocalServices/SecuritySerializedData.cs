/*
 * Groups, in one serializable object, an invoice-sending flag, active cash registers, business
 * variables, the active promotion and commission groups and employee types, all typed from the
 * admin service reference.
 */
using System;
using BrilaNia.PromocionesPlugin.LocalServices.AdminServiceReference;

namespace BrilaNia.PromocionesPlugin.LocalServices
{
    [Serializable]
    public class SecuritySerializedData
    {
        public bool EmprsaEnviaFacturas { get; set; }

        public Caja[] CajasActivas { get; set; }

        public VariableNegocio[] VariablesNegocio { get; set; }

        public PromocionesGrupo GrupoPromocionesActivo { get; set; }
        public PromocionesGrupo GrupoComisionesActivo { get; set; }
        public TipoEmpleado[] TiposEmpleado { get; set; }
    }
}
