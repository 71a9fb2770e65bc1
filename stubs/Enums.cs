// Stand-in of the CYVIVEX platform (a host program that no registry serves): the enums that the
// Comos module names, with the values it uses.
namespace CYVIVEX.Kernel
{
    public enum ProxyImportStatus
    {
        Prepared,
        NeedsToBeImported,
        Queued,
        Imported,
        ImportFail
    }

    /// <summary>
    /// The export scanner takes every status above NotActive.
    /// </summary>
    public enum ProxyExportStatus
    {
        Undefined,
        Unknown,
        NotActive,
        NotQueued,
        NotExported,
        ExportRestart,
        ExportFailed,
        Completed,
        OutOfSync,
        Failed,
        ImportDeleted
    }

    public enum ProxyUpdateModes
    {
        ProxyToObject,
        ObjectToProxy,
        BiDirectional,
        Initialize,
        ValidUntilExported,
        ValidUntilChangedInExport
    }

    public enum PropertyTypes
    {
        Boolean,
        Decimal,
        Double = Decimal,
        Integer,
        GeoInformation,
        TimeStamp,
        DateTime = TimeStamp,
        DisplayValue,
        HyperLink,
        String,
        FilePath,
        FileLink,
        Picture,
        Document,
        Vector
    }

    public enum SystemStrings
    {
        MetaProxyMetaClassAttributeName,
        ATTR_CREATE_DATETIME
    }

    public enum SystemObjects
    {
        Modul
    }

    public enum QuerySearchItemOperator
    {
        Equal
    }
}
