using System;
using System.Collections.Generic;
using CYVIVEX.Kernel;
using CYVIVEX.Kernel.Content;
using CYVIVEX.Kernel.Metamodel;
using System.Xml.XPath;
using CYVIVEX.Kernel.Changeset;
using CYVIVEX.Kernel.Changeset.Metric;
using CYVIVEX.Linq;
using CYVIVEX.Kernel.Expressions;
using CYVIVEX.Interface.Util;
using CYVIVEX.Kernel.GenericDB;
using System.Reflection;
using CYVIVEX.Kernel.Security;
using CYVIVEX.Kernel.Manipulation;
using CYVIVEX.Interface.Common;
using CYVIVEX.Kernel.OperationModes;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace CYVIVEX.Interface.Module.Comos.Import
{
    /// <summary>
    /// Checks one imported value against all values of the same entry and outputs the value to
    /// store.
    /// </summary>
    public interface IImportValueValidator
    {
        bool ValidateValue(ImportValueItem value, List<ImportValueItem> allValues, out String validatedValue);
    }

    
}
