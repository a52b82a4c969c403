/*
 * Wraps three database handler calls. Each method packs its arguments into a NameValueMaps, runs
 * DbHelper.ExecuteDBHandler with a WMethod, and decodes the XML reply into a NameValueMapsList
 * before reading values from it. The two read methods throw CustomException 1009 on an empty
 * reply; the update method returns a default Error instead.
 */
using AppMsg;
using CvEntity;
using CvEnum.Search;
using static DM2WebDB.DbHelper;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.support;
using DM2WebLib.UI.CC.Admin;
using System.Collections.Generic;
using System.Linq;
using XmlManagedMsg;

namespace DM2WebDB.sea
{
    public class dbDatasourceHandler
    {
        #region Public methods

        /// <summary>
        /// Maps each returned property name to its value. Dictionary.Add throws ArgumentException
        /// if the reply repeats a property name.
        /// </summary>
        public Dictionary<string, string> GetDatasourceProperty(int dataSourceId, List<string> properties)
        {
            Dictionary<string, string> output = new Dictionary<string, string>();

            NameValueMaps input = new NameValueMaps();
            input.AddValue(DbInOutParam.DataSourceId, dataSourceId);
            input.AddValues(DbInOutParam.DataSourcePropertiesName, properties);

            string resp = DbHelper.ExecuteDBHandler(WMethod.DM_GetDatasourceProperty, input);
            if (!string.IsNullOrEmpty(resp))
            {

                NameValueMapsList msgIn = new NameValueMapsList();
                XMLDecoder.ReadXml(resp, msgIn);

                // If the reply decodes to no list, the null checks skip the loop and an empty
                // dictionary is returned.
                msgIn?.nameValueMaps?.ForEach(r =>
                {
                    output.Add(r.GetValue<string>(DbInOutParam.DataSourcePropertyName),
                        r.GetValue<string>(DbInOutParam.DataSourcePropertyValue));
                });
            }
            else
            {
                throw new CustomException(1009, "Failed to get datasource property from webserver.");
            }
            return output;
        }

        public GetCollectionsResp GetCoresInformation(int cloudId, List<string> coreNames)
        {
            GetCollectionsResp coresInformation = new GetCollectionsResp();

            NameValueMaps input = new NameValueMaps();
            input.AddValues(DbInOutParam.CoreNames, coreNames);
            input.AddValue(DbInOutParam.CloudId, cloudId);

            string resp = DbHelper.ExecuteDBHandler(WMethod.DM_GetCoresInfo, input);
            if (!string.IsNullOrEmpty(resp))
            {
                NameValueMapsList msgIn = new NameValueMapsList();
                XMLDecoder.ReadXml(resp, msgIn);

                // Only the first map is read. Its CoresInfo value is itself XML and is decoded
                // again into the response object. With no maps, an empty GetCollectionsResp is
                // returned.
                var nameValueMaps = msgIn.nameValueMaps.FirstOrDefault();
                if (nameValueMaps != null)
                {
                    XMLDecoder.ReadXml(nameValueMaps.GetValue<string>(DbInOutParam.CoresInfo), coresInformation);
                }
            }
            else
            {
                throw new CustomException(1009, "Failed to get cores information from webserver.");
            }
            return coresInformation;
        }

        public Error UpdateIndexScalingResults(ScaleIndexReq scaleJobResult)
        {
            Error res = new Error();
            NameValueMaps input = new NameValueMaps();
            // The whole request object is XML-encoded into a single parameter.
            input.AddValue(DbInOutParam.IndexScalingJobResult, XMLEncoder.encode(scaleJobResult));

            string resp = DbHelper.ExecuteDBHandler(WMethod.DM_UpdateIndexScalingResult, input);
            // An empty reply does not throw here, unlike the two methods above; the caller gets a
            // default Error.
            if (!string.IsNullOrEmpty(resp))
            {
                NameValueMapsList msgIn = new NameValueMapsList();
                XMLDecoder.ReadXml(resp, msgIn);
                // A response with no maps leaves the default Error.
                XMLDecoder.ReadXml(msgIn.nameValueMaps.FirstOrDefault()?.GetValue<string>(DbInOutParam.IndexScalingJobUpdateOutput), res);
            }
            return res;
        }
        #endregion
    }
}
