/*
 * Defines the module's shared vocabulary: a numbered set of message codes and the literal element
 * and attribute names of the XML exchange documents. The enum members carry explicit integers, so
 * a stored or compared number keeps its meaning even if members are reordered, and the nested
 * static classes group the string constants by whether they name an element or an attribute.
 */
using System;

namespace CYVIVEX.Interface.Module.Comos
{
    public enum CustomMessages : int
    {
        /// <summary>
        /// Undefined is -1, outside the positive range 1 to 17 used by every other code, so it
        /// cannot collide with a real message.
        /// </summary>
        Undefined = -1,
        ImportStarted = 1,
        ImportFinished = 2,
        ExportStarted = 3,
        ExportFinished = 4,
        HandshakeImportStarted = 5,
        HandshakeImportFinished = 6,
        NoExternalKey = 7,
        NoMetaProxy = 8,

        /// <summary>
        /// The numbering continues without gaps from 9 to 17, covering queueing and update failures
        /// and per-object outcomes.
        /// </summary>
        QueueForImportFailed = 9,
        QueueForExportFailed = 10,
        UpdateToCyvivexFailed = 11,
        UpdateToProxyFailed = 12,
        CyvivexObjectNotFound = 13,
        CyvivexObjectUpdated = 14,
        ReferencesUpdated = 15,
        PropertiesUpdated = 16,
        CreateProxyFailed = 17,
    }

    public static class XmlStrings
    {
        #region Elements

        public static class Elements
        {
            public const string ComosExport = "ComosExport";
            public const string ComosHandshake = "ComosHandshake";
            public const string CyvivexExport = "CyvivexExport";
            public const string CyvivexHandshake = "CyvivexHandshake";

            /// <summary>
            /// Ack and Nak are the element names of the two kinds of handshake answer.
            /// </summary>
            public const string HandshakeACK = "Ack";
            public const string HandshakeNAK = "Nak";

            public const string ComosName = "ComosName";
            public const string ComosLabel = "ComosLabel";
            public const string ComosDescription = "ComosDescription";
            public const string ComosOwner = "ComosOwner";
            public const string ComosFilepath = "ComosFilepath";

            /// <summary>
            /// These two share their literal text with the attributes of the same name in
            /// Attributes, so the same name can appear as either an element or an attribute.
            /// </summary>
            public const string WorkingOverlayUid = "overlayUid";
            public const string ProjectUid = "projectUid";

            public const string Value = "value";
            public const string IndexValue = "xvalue";
        }

        #endregion

        #region Attributes

        public static class Attributes
        {
            public const string LCID = "lcid";
            public const string Index = "idx";
            public const string Language = "lang"; // language Conversion
            public const string Datatype = "t";

            public const string MetaUid = "metaUid";
            public const string ComosUid = "comosUid";
            public const string CyvivexUid = "cyvivexUid";

            /// <summary>
            /// The XML carries these short literals rather than the member names, so matching has
            /// to use the constant values.
            /// </summary>
            public const string UpdateTimestamp = "uts";
            public const string ValidationTimestamp = "vts";
            public const string UpdateUser = "uuser";
            public const string Hashcode = "hashCode";

            public const string WorkingOverlayName = "overlayName";
            /// <summary>
            /// The literal spelling here differs from the member name, and lookups compare against
            /// the literal.
            /// </summary>
            public const string WorkingOverlayHirarchie = "overlayhierarchie";
            public const string WorkingOverlayId = "overlayId";
            public const string WorkingOverlayUid = "overlayUid";

            public const string ProjectName = "projectName";
            public const string ProjectUid = "projectUid";
            public const string TimeZone = "timeZone";
        }

        #endregion
    }
}
