/*
 * Translates each CustomMessages value into a fixed English text through a single switch.
 */
using System;

namespace CYVIVEX.Interface.Module.Comos
{
	public static class MessageManager
	{

		/// <summary>
		/// Internal, so only code in this assembly can call it; there is no table or localisation,
		/// so each message needs its own case here.
		/// </summary>
		internal static string GetMessage(CustomMessages messageIdx)
		{
			switch (messageIdx)
			{
				case CustomMessages.ImportStarted:
					return "Import started";
				case CustomMessages.ExportStarted:
					return "Export started";
				case CustomMessages.HandshakeImportStarted:
					return "Handshake import started";
				case CustomMessages.NoExternalKey:
					return "No external key property defined.";
				case CustomMessages.NoMetaProxy:
					return "No MetaProxy mapping available";
				case CustomMessages.QueueForImportFailed:
					return "Proxy could not be queued for import.";
				case CustomMessages.QueueForExportFailed:
					return "Proxy could not be queued for export.";
				case CustomMessages.UpdateToCyvivexFailed:
					return "Update of object failed.";
				case CustomMessages.UpdateToProxyFailed:
					return "Update of proxy failed.";
				case CustomMessages.CyvivexObjectNotFound:
					return "Cyvivex object could not be found.";
				case CustomMessages.CyvivexObjectUpdated:
					return "Object successfully updated.";
				case CustomMessages.ReferencesUpdated:
					return "Referenced successfully updated.";
				case CustomMessages.PropertiesUpdated:
					return "Properties updated";

				// Any value without a case, such as an integer cast to CustomMessages that matches
				// no member, returns "undefined", so the result is never null.
				default:
					return "undefined";
			}
		}
	}
}
