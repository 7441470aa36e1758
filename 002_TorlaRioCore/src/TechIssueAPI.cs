/*
 * Client for a helpdesk ticket service over HTTPS. It can create a ticket, update one, and upload
 * a file to an existing ticket, all against URLs built from the Host setting. Each method
 * temporarily forces TLS 1.2 on the process-wide ServicePointManager and puts the previous value
 * back in a finally block. Create and update send the same JSON request type and read the same
 * reply type. They return null instead of throwing when the server refuses the request, and log
 * what it said. The upload delegates to Uploader and only reports true or false.
 */
using TorlaRio.Core.Helpers;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace TorlaRio.Core
{
    // Tech issue forwarded to service "Tickets"

    public class TechIssueAPI
    {
        /// <summary>
        /// Host returns this production address unless the system setting HelpdeskServerUrl names
        /// another one; every request below is built from it.
        /// </summary>
        const string ProductionHost = "https://shop-broker.example";
        string Host {
            get {
                return SystemSettings.Instance.GetSetting("HelpdeskServerUrl") ?? ProductionHost;
            }
        }

        public bool AttachFile(string ticketId, string path, string accessToken, IWebProxy proxy)
        {
            // SecurityProtocol is global to the process, so the old value is kept here and
            // restored in the finally block whether the upload succeeds or throws.
            var currentProtocol = ServicePointManager.SecurityProtocol;
            try {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // Required to connect to the REST API

                var filename = Path.GetFileName(path);
                // Values are concatenated as given. For example, ticketId "42" and path
                // C:\x\log.zip give Host +
                // "/users/tickets/42/attachFile?file_name=log.zip&access_token=" + the token.
                var requestUrl = Host + "/users/tickets/" + ticketId + "/attachFile?file_name=" + filename + "&access_token=" + accessToken;

                var postData = new NameValueCollection();
                postData.Add("filename", filename);

                // must add form data (if you don't you get the response with "status_code": 403,"status_desc": "Forbidden", With SSL handshake failure"

                UploadResult<AttachFileResponse> response = Uploader.HttpUploadFile<AttachFileResponse>(requestUrl, 
                                                                path, 
                                                                "file" /* name of form-data */, 
                                                                "application/zip", 
                                                                postData, 
                                                                proxy /* any proxy, local, hosted*/, 
                                                                "POST",
                                                                null);
                // An upload counts as successful when Uploader reports no error content. There is
                // no catch here, so any exception reaches the caller after the protocol is
                // restored.
                return response.ErrorContent == null;
            }
            finally {
                ServicePointManager.SecurityProtocol = currentProtocol;
            }
        }



        /// <summary>
        /// Returns the parsed ticket only when the server answers 201 Created. A different status
        /// or a caught WebException is logged and yields null. Any other exception type propagates
        /// after the protocol is restored.
        /// </summary>
        public CreateTicketResponse CreateTicket(string accessToken, string subject, string comment) {
            
            var currentProtocol =ServicePointManager.SecurityProtocol;
            
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Serializes to JSON of the form
                // {"access_token":…,"ticket":{"subject":…,"comment":{"body":…}}}, following the
                // property names of CreateTicketRequest.
                CreateTicketRequest request = new CreateTicketRequest();
                request.access_token = accessToken;
                request.ticket.subject = subject;
                request.ticket.comment = new CreateTicketRequest.Ticket.Comment {
                    body = comment
                };

                var requestUrl = Host + "/users/tickets/create";
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream())) {
                    string json = JsonConvert.SerializeObject(request);
                    streamWriter.Write(json);
                    streamWriter.Flush();
                }

                // HttpWebRequest.GetResponse throws WebException for 4xx and 5xx statuses. The
                // else branch below therefore only sees other non-201 replies, such as 200.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.Created) {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                        var responseText = streamReader.ReadToEnd();

                        CreateTicketResponse response = JsonConvert.DeserializeObject<CreateTicketResponse>(responseText);
                        return response;
                    }
                }
                else {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                        var responseText = streamReader.ReadToEnd();
                        LogHelper.Error("Create Ticket Response: " + responseText);
                    }
                }
            }
            catch (WebException we) { // this is here to capture the response for debugging
                // Response is null when no HTTP reply arrived, for example on a connection or DNS
                // failure. In that case text stays null and the log line ends after the colon.
                WebResponse errResp = we.Response;
                HttpWebResponse errorResponse = errResp as HttpWebResponse;
                string text = null;
                if (errorResponse != null) {
                    using (errorResponse)
                    using (StreamReader esr = new StreamReader(errorResponse.GetResponseStream())) {
                        text = esr.ReadToEnd();
                    }
                }
                LogHelper.Error(we.Message);
                LogHelper.Error("Create Ticket Response: " + text);

            }
            finally {
                ServicePointManager.SecurityProtocol =currentProtocol;
            }

            // Reached after a non-201 status or a caught WebException.
            return null;
        }

        /// <summary>
        /// Works like CreateTicket, but sends PUT to the ticket's own URL, e.g. Host +
        /// "/users/tickets/42". It treats only 200 OK as success, reuses the create request and
        /// response types, and returns null on other statuses or on a WebException.
        /// </summary>
        public CreateTicketResponse UpdateTicket(string accessToken, string ticketId, string subject, string comment) {

            var currentProtocol = ServicePointManager.SecurityProtocol;
            
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                CreateTicketRequest request = new CreateTicketRequest();
                request.access_token = accessToken;
                request.ticket.subject = subject;
                request.ticket.comment = new CreateTicketRequest.Ticket.Comment
                {
                    body = comment
                };

                var requestUrl = Host + "/users/tickets/" + ticketId;
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "PUT";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream())) {
                    string json = JsonConvert.SerializeObject(request);
                    streamWriter.Write(json);
                    streamWriter.Flush();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK) {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                        var responseText = streamReader.ReadToEnd();

                        CreateTicketResponse response = JsonConvert.DeserializeObject<CreateTicketResponse>(responseText);
                        return response;
                    }
                }
                else {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream())) {
                        var responseText = streamReader.ReadToEnd();
                        LogHelper.Error("Update Ticket Response: " + responseText);
                    }
                }
            }
            catch (WebException we) { // this is here to capture the response for debugging
                WebResponse errResp = we.Response;
                HttpWebResponse errorResponse = errResp as HttpWebResponse;
                string text = null;
                if (errorResponse != null) {
                    using (errorResponse)
                    using (StreamReader esr = new StreamReader(errorResponse.GetResponseStream())) {
                        text = esr.ReadToEnd();
                    }
                }
                LogHelper.Error(we.Message);
                LogHelper.Error("Update Ticket Response: " + text);
            }
            finally {
                ServicePointManager.SecurityProtocol = currentProtocol;
            }

            return null;
        }
    }
}
