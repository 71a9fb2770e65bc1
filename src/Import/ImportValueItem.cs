/*
 * Holds one imported value together with its meta proxy property, timestamp, index and external
 * key, for IImportValueValidator implementations.
 */
using System;
using CYVIVEX.Kernel;

namespace CYVIVEX.Interface.Module.Comos.Import
{
  public class ImportValueItem
  {
    public string Value { get; internal set; }
    public MetaProxyProperty ProxyProperty { get; internal set; }
    public DateTime TimeStamp { get; internal set; }
    public int Index { get; internal set; }
    public string ExternalKey { get; internal set; }
  }
}
