/*
 * Posts files as multipart/form-data in two ways. UploadMultipart builds the whole body in memory
 * and sends it with WebClient, ignoring the reply. HttpUploadFile streams form fields and an
 * optional file through an HttpWebRequest, reports progress per chunk, and turns the reply into an
 * UploadResult holding either the JSON-deserialized object or error text. Each boundary comes from
 * the current tick count in hex, so it changes per call.
 */
using TorlaRio.Core.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace TorlaRio.Core
{
    public class Uploader
    {
        public static void UploadMultipart(byte[] file,string filename,string contentType,string url)
        {
            var client = new WebClient();
            // Body lines add two more dashes in front of this boundary, and the closing line also
            // adds two after it.
            var boundary = "------------------------" + DateTime.Now.Ticks.ToString("x");
            client.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);
            // Only the part headers go through the client's text encoding; the file bytes are sent
            // unchanged between them.
            var package = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", boundary, filename, contentType);

            var nfile = client.Encoding.GetBytes(package).Concat(file).Concat(client.Encoding.GetBytes(string.Format("\r\n--{0}--\r\n", boundary))).ToArray();

            // The reply bytes are not used; a failed request throws out of this method.
            var response = client.UploadData(url, "POST", nfile);   
        }

        public static UploadResult<T> HttpUploadFile<T>(string url, string file, string paramName, 
            string contentType, NameValueCollection nvc, IWebProxy proxy, string method = "POST", IUploadReportListener progressListener = null)
        {
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Starts with CRLF so each part also ends the previous part's content; before the
            // first part this only adds a leading blank line.
            byte[] boundarybytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
            wr.Proxy = proxy;
            wr.ContentType = "multipart/form-data; boundary=" + boundary;
            wr.Method = method;
            wr.KeepAlive = true;
            wr.Credentials = CredentialCache.DefaultCredentials;

            // Content type, method and credentials must be set before this call, as the body is
            // written next.
            Stream rs = wr.GetRequestStream();
            
            string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            // nvc must not be null; each entry becomes its own text part, encoded as UTF-8.
            foreach (string key in nvc.Keys)
            {
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                string formitem = string.Format(formdataTemplate, key, nvc[key]);
                byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                rs.Write(formitembytes, 0, formitembytes.Length);
            }

            if (file != null)
            {
                rs.Write(boundarybytes, 0, boundarybytes.Length);
                string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                // Only the lower-cased file name, without folders, is sent as the part's filename.
                string template = Path.GetFileName(file).ToLower();

                string header = string.Format(headerTemplate, paramName, template, contentType);
                byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                rs.Write(headerbytes, 0, headerbytes.Length);

                FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                byte[] buffer = new byte[4096];
                int bytesRead = 0;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    rs.Write(buffer, 0, bytesRead);
                    // Receives the size of each chunk, at most 4096 bytes, not a running total.
                    if (progressListener != null)
                        progressListener.ReportProgress(bytesRead);

                }
                fileStream.Close();
            }

            byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            rs.Write(trailer, 0, trailer.Length);
            rs.Close();

            WebResponse wresp = null;
            try
            {
                wresp = wr.GetResponse();
                Stream stream2 = wresp.GetResponseStream();
                StreamReader reader2 = new StreamReader(stream2);
                string responseData = reader2.ReadToEnd();
                wresp.Close();

                // A body that Json.NET cannot turn into T throws and ends in the general catch
                // below.
                return new UploadResult<T> { ResultObject = JsonConvert.DeserializeObject<T>(responseData) };
            }
            catch(WebException webEx)
            {
                var response = webEx.Response as HttpWebResponse;
                TextReader tr = response != null ? new StreamReader(response.GetResponseStream()) : null;
                // ErrorContent gets the server's error body when there is one, otherwise the
                // WebException status name such as Timeout.
                var tErr = tr != null ? tr.ReadToEnd() : null;
                response?.Close();
                LogHelper.Error(string.Format("Error from server during upload Url:{0}; FileName:{1}; HttpCode: {2}; Returned Error:{3}", url, file, webEx.Status,tErr));
                if (wresp != null)
                {
                    wresp.Close();
                    wresp = null;
                }
                return new UploadResult<T>() { ErrorContent = string.IsNullOrEmpty(tErr) ? webEx.Status.ToString() : tErr };
            }
            catch (Exception ex)
            {
                // Other failures are logged and fall through to the UnkownError result after the
                // finally block.
                LogHelper.Error(string.Format("Error during upload Url:{0}; FileName:{1}",url,file), ex, true);
                if (wresp != null)
                {
                    wresp.Close();
                    wresp = null;
                }
            }
            finally
            {
                wr = null;
            }
            return new UploadResult<T>() { ErrorContent = "UnkownError" };
        }
    }

    /// <summary>
    /// On success ResultObject is set; on failure ErrorContent holds text and ResultObject is
    /// default(T).
    /// </summary>
    public class UploadResult<T>
    {
        public T ResultObject { get; set; }
        public string ErrorContent;
    }
}
