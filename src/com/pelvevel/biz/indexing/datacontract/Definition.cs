using System;
using System.Linq;
using System.Runtime.Serialization;

namespace com.pelvevel.biz.indexing.datacontract
{
    /// <summary>
    /// Data types a schema field can have.
    /// </summary>
    [DataContract]
    public enum SchemaDataType
    {
        [EnumMember]
        String,
        // String value saved in lower case
        [EnumMember]
        LowerCaseString,
        [EnumMember]
        LongString,
        [EnumMember]
        Int,
        [EnumMember]
        Long,
        [EnumMember]
        Double,
        [EnumMember]
        Float,
        [EnumMember]
        UtcDate,
        [EnumMember]
        Boolean,
        [EnumMember]
        Location,
        [EnumMember]
        Binary,

    }
    /// <summary>
    /// Bit flags that combine per field. For example, Searchable | Sorting is 17.
    /// </summary>
    [DataContract]
    [Flags]
    public enum FeatureList : long
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Searchable = 1,
        [EnumMember]
        FacetOrExport = 2,
        [EnumMember]
        MultiValued = 4,
        [EnumMember]
        ShowInResults = 8,
        [EnumMember]
        Sorting = 16,
        [EnumMember]
        Required = 32,
        [EnumMember]
        SearchByDefault = 64,
        [EnumMember]
        RoundedValue = 128,
        [EnumMember]
        PathToken = 256,
        [EnumMember]
        PartialSearch = 512, //Supported only by P & In fields currently.
        [EnumMember]
        LazyLargeField = 1024,  //Bit 10 (counts from 0) is only used a flag to identify fields which contains contents that needs to be resolved in run time. 
        [EnumMember]
        EmailRecipientToken = 2048,
        [EnumMember]
        EmailRecipientField = 4096,
        [EnumMember]
        EntityField = 8192,
    }
    /// <summary>
    /// Separate flag set kept apart from FeatureList.
    /// </summary>
    [DataContract]
    [Flags]
    public enum InternalFeatureList : long
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        InternalAttribute1 = 1,
    }

    public enum FieldOperationType
    {
        NONE,
        ADD,
        UPDATE,
        DELETE
    }
}
