/*
 * Groups static helpers: a data folder under the shared application data directory, an MD5 string
 * extension, conversion of exceptions into WCF faults, and machine identification by name and
 * network adapter. The folder helpers create any missing directories on each call. The fault
 * helpers log through LogHelper, which writes into that same folder.
 */
using System;
using System.Text;

using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Management;

namespace BrilaNia.PromocionesPlugin.PromocionesUtils
{
   public static  class Util
    {
       public const string WEB_ADMIN_CODE = "WEB_ADMIN";
       public const string WINDOWS_SERVICE_CODE = "WINDOWS_SERVICE";

       /// <summary>
       /// Returns the path with a trailing backslash so callers can append a file name directly, as
       /// LogHelper does with Log.txt.
       /// </summary>
       public static string GetApplicationPath()
        {
            string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!Directory.Exists(basePath + @"\Brilania_SA"))
                Directory.CreateDirectory(basePath + @"\Brilania_SA");
            if (!Directory.Exists(basePath + @"\Brilania_SA\Promociones"))
                Directory.CreateDirectory(basePath + @"\Brilania_SA\Promociones");           
            return basePath + @"\Brilania_SA\Promociones\"; 
        }
        /// <summary>
        /// Hashes the ASCII bytes of str and turns the 16 hash bytes back into text with ASCII
        /// decoding, so the result is a 16-character string rather than hex digits.
        /// </summary>
        public static string EncryptMD5String(this string str)
        {
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            byte[] bs = Encoding.ASCII.GetBytes(str);
            bs = x.ComputeHash(bs);
            return Encoding.ASCII.GetString(bs);
        }
        /// <summary>
        /// Envuelve una objeto T en una FaultException<T>, mostrando por default su Mensaje.
        /// </summary>
        public static FaultException<T> GetFault<T>(this T fault) where T : AppFault
        {
            // The fault's Message becomes the fault reason, so clients can read it even without
            // knowing T.
            return new FaultException<T>(fault, fault.Message);
        }
        /// <summary>
        /// Si la excepcion en un FaultException loguela y devuelvelo, si no normaliza la excepcion en una FaultException(UnhandledAppExcepcion) y loguexla
        /// </summary>
        public static FaultException GetFaultAndLog(this Exception ex)
        {
            // Faults that are already wrapped pass through unchanged. Any other exception becomes
            // an UnhandledAppExcepcion that carries its message and its inner exception's message.
            // Both cases are logged as information, not as errors.
            if (ex is FaultException)
            {
                var fault = ex as FaultException;
                LogHelper.Log("FAULT: " + fault.Message);
                return fault;//ya esta normalizada
            }
            else
            {
                LogHelper.Log("FAULT: " + ex.Message);
                return new UnhandledAppExcepcion(ex.Message, ex.InnerException)
                    .GetFault<UnhandledAppExcepcion>();
            }
        }

        public static string GetPCName()
        {
            return Environment.MachineName;
        }
        public static string GetMACAddress()
        {
            try 
	        {	        
                // Takes the MAC of the first adapter that reports IP enabled, in the order WMI
                // lists them; later adapters are only disposed. The colons are stripped. An empty
                // string comes back when no adapter qualifies or the query fails.
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                string macAddress = string.Empty;
                foreach (ManagementObject mo in moc)
                {
                    if (macAddress == string.Empty) 
                    { 
                        if((bool) mo["IPEnabled"]) 
                            macAddress =  mo["MacAddress"].ToString(); 
                    } 
                    mo.Dispose();
                }
                moc.Dispose();
                mc.Dispose();
                macAddress = macAddress.Replace(":", "");
                return macAddress;
            }
            catch(Exception ex)
            {
                LogHelper.Log(ex, "");
                return "";
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, the result has no trailing separator unless subDir
        /// ends with one.
        /// </summary>
        public static string GetApplicationPath(string subDir)
        {
            string basePath = Util.GetApplicationPath();
            string path = Path.Combine(basePath, subDir);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }
    }
}
