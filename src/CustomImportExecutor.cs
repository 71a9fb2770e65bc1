using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos
{
    /// <summary>
    /// Writes the already prepared Proxies to the platform synchronously, logging each proxy before
    /// the update and each result after it.
    /// </summary>
    public class CustomImportExecutor : InterfaceExecutionBase
    {
        /// <summary>
        /// This executor would be used if there were no asynchronous mechanism 
        /// like the import queue. This executor accepts a list of proxy objects, 
        /// and can run the import immediate without having to wait for a scheduled import process.
        /// </summary>
        /// <param name="environment"></param>
        public CustomImportExecutor(CYVIVEXEnvironment environment)
            : base(environment)
        { }

        /// <summary>
        /// This method constitutes the heart of the importing mechanism.
        /// </summary>
        /// <returns></returns>
        public override IList<ProxyUpdateInformationBase> Execute()
        {
			StringBuilder sb = new StringBuilder();
			sb.Append("About to write the following proxies to ubikles:" + System.Environment.NewLine);
			foreach (Proxy p in Proxies)
			{
				sb.Append(string.Format("\tProxy Id: {0} with CTS {1} {2}", p.ID, p.CreationTimeStamp, System.Environment.NewLine));
			}
			CYVIVEXKernel.LogDebugOutput(MethodInfo.GetCurrentMethod(),
				103011, sb.ToString() , this);

			// Cast and ToList copy the result into a base-type list so that it can be logged,
			// handed to UpdateTargetReferences and returned.
			IList<ProxyUpdateInformationBase> retVal = CreateProxyManagerInstance().UpdateProxyToCyvivex(Proxies).Cast<ProxyUpdateInformationBase>().ToList();


			CYVIVEXKernel.LogDebugOutput(MethodInfo.GetCurrentMethod(),
				103012, string.Format("Result Count: {0}", retVal.Count), this);

			foreach (ProxyUpdateInformationBase pui in retVal)
			{
				StringBuilder sbp = new StringBuilder();
				// Assumes that every result carries both a proxy and a platform instance; a result
				// missing either would throw here.
				sbp.Append(string.Format("pui.ProxyInstance.ID {0} with CTS {1}{2}", pui.ProxyInstance.ID, pui.ProxyInstance.CreationTimeStamp, System.Environment.NewLine));
				sbp.Append("pui.CyvivexInstance.ID " + pui.CyvivexInstance.ID + System.Environment.NewLine);
				sbp.Append(string.Format("Successfull: {0} - Errorcode: {1}{2}", pui.Successfull, pui.ErrorCode, System.Environment.NewLine));
				foreach (ProxySyncValueInformation syncValue in pui.DetailValueInformation)
				{
					sbp.Append(string.Format("\tProperty ErrorCode: {0}{1}", syncValue.ErrorCode, System.Environment.NewLine));
				}
				CYVIVEXKernel.LogDebugOutput(MethodInfo.GetCurrentMethod(),
					103013, sbp.ToString() + System.Environment.NewLine + System.Environment.NewLine, this);
			}
			// Runs after all proxies are written, so overrides see every update result, including
			// failed ones.
			UpdateTargetReferences(retVal);
			return retVal;
		}

        /// <summary>
        /// Subclasses mays have to implement this method in order to have the opportunity to update references according 
        /// to external instructions
        /// </summary>
        /// <param name="updateResult"></param>
        protected virtual void UpdateTargetReferences(IList<ProxyUpdateInformationBase> updateResult)
        {
            // Do nothing
        }

        /// <summary>
        /// Return a custom-defined scanner.
        /// </summary>
        /// <param name="metaProxy"></param>
        /// <returns></returns>
        protected override Scanner.IProxyScanner GetProxyScannerInstance(MetaProxy metaProxy)
        {
            // Only proxies whose import status is Prepared are picked up by this executor.
            return new Scanner.ProxyByImportStatusScanner(metaProxy, ProxyImportStatus.Prepared);
        }
    }
}
