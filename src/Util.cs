/*
 * Static helpers shared across the service. They make a JSON call with RestSharp, strip an XML
 * declaration and build the SQL Server connection string from configuration. They also download
 * files and ensure a folder exists under the service directory. None of them keep state between
 * calls.
 */
using System;
using System.IO;
using Xml = System.Xml;
using System.Net;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;

namespace EvteBex
{
    /// <summary>
    /// Classe destinada para os procedimentos gerais e metodos genericos da solução.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Sends body as the raw JSON request body to methodApi under url, adds every header and
        /// deserializes the response content into T. headers must not be null because it is
        /// enumerated.
        /// </summary>
        public static T sendJson<T>(string url, string methodApi, Method method, string body, Dictionary<string, string> headers) where T : class
        {
            RestClient client = new RestClient(url);
            RestRequest request = new RestRequest(methodApi, method);
            request.RequestFormat = DataFormat.Json;
            foreach (var header in headers)
            {
                request.AddHeader(header.Key, header.Value);
            }
            request.AddParameter("application/json", body, ParameterType.RequestBody);

            return JsonConvert.DeserializeObject<T>(client.Execute(request).Content.ToString());
        }

        public static string RemoveXmlDefinition(string xml)
        {
            // Parsing throws on malformed XML, and XDocument re-serializes the result, so its
            // formatting can differ from the input.
            XDocument d = XDocument.Parse(xml);
            d.Declaration = null;
            return d.ToString();
        }

        public static string GetConfigConnectionString()
        {
            // Server, database, user and password all come from ConfigHelper at each call.
            var connectionStringBuilder = new SqlConnectionStringBuilder();
            connectionStringBuilder.DataSource = ConfigHelper.GetConfigIpBD();
            connectionStringBuilder.InitialCatalog = ConfigHelper.GetConfigNameBD();
            connectionStringBuilder.UserID = ConfigHelper.GetConfigUserBD();
            connectionStringBuilder.Password = ConfigHelper.GetConfigPassBD();
            return connectionStringBuilder.ConnectionString;
        }

        public static byte[] downloadFileByUrlLoadInMemory(string url)
        {
            // Exceptions from the download reach the caller, unlike the file variant below.
            using (WebClient webClient = new WebClient())
            {
                return webClient.DownloadData(url);
            }
        }

        public static bool dowloadFileByUrlInFolder(string url, string fileName)
        {
            WebClient webClient = new WebClient();

            // Any failure is reported as false and its exception is discarded; the client is
            // disposed either way.
            try
            {
                webClient.DownloadFile(url, fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                webClient.Dispose();
            }
        }

        public static bool checkFolder(string nameFolder)
        {
            try
            {
                // The folder is resolved against the service directory, not the working directory.
                // An existing folder counts as success, and any error gives false.
                string path = Path.Combine(ConfigHelper.ServiceDirectory(), nameFolder);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
