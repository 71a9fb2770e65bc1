/*
 * Declares the contract for checking one imported value against all values of the same import and
 * producing the validated text.
 */
using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
using System.Xml.XPath;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace CYVIVEX.Interface.Module.Comos.Import
{
    public interface IImportValueValidator
    {
        bool ValidateValue(ImportValueItem value, List<ImportValueItem> allValues, out String validatedValue);
    }

    
}
