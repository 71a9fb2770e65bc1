/*
 * Chooses the value to import for an item. A property whose name ends in _TS or _USER is cleared
 * when, in the same batch, its base property (the name before the last underscore) has an empty
 * value. Every call with non-null input returns true.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos.Import
{
  public class ValidationImportValidator : IImportValueValidator
  {
    #region implementation of IImportValueValidator
    private const string _TS = "_TS";
    private const string _USER = "_USER";

    public virtual bool ValidateValue(ImportValueItem value, List<ImportValueItem> allValues, out string validatedValue)
    {
      if (value != null && allValues != null)
      {
        validatedValue = value.Value;

        // check for validated values
        if (value.ProxyProperty != null)
        {
          if (value.ProxyProperty.Name.EndsWith(_TS) || value.ProxyProperty.Name.EndsWith(_USER))
          {
            // For example, "STATUS_TS" gives "STATUS". Any item named STATUS with an empty value
            // sets the result to null, and one such match is enough.
            string valueProp = value.ProxyProperty.Name.Substring(0, value.ProxyProperty.Name.LastIndexOf('_'));

            if (!string.IsNullOrEmpty(valueProp))
            {
              foreach (ImportValueItem item in allValues)
              {
                if (item.ProxyProperty != null && item.ProxyProperty.Name.Equals(valueProp) && string.IsNullOrEmpty(item.Value))
                {
                  validatedValue = null;
                }
              }
            }
          }
        }

        return true;
      }

      validatedValue = null;
      return false;
    }

    #endregion
  }
}
