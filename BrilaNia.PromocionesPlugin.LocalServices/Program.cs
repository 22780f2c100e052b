using System.Windows.Forms;
using System.ServiceProcess;

namespace BrilaNia.PromocionesPlugin.LocalServices
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        static void Main()
        {
            // Runs PromocionesService as a Windows service; it must be started by the service
            // control manager, not directly.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{
				new PromocionesService()
			};

            ServiceBase.Run(ServicesToRun);
        }
    }
}
