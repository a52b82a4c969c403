/*
 * Enumerates four index gateway operations, each a lookup of subclient IDs or datasources.
 */
namespace com.pelvevel.biz.search
{
    public enum IndexGatewayOperationType
    {
        GET_SUBCLIENT_APPTYPE_ID,
        GET_SUBCLIENT_DATASOURCE_ID,
        GET_SUBCLIENT_BACKUP_SET_ID,
        GET_DATASOURCES_BY_SUBCLIENTID
    }
}
