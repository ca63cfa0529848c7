/*
 * Wraps a set of HTTP POST calls to an upload service whose base address comes from application
 * settings, each returning success as the boolean "result" field of a JSON reply.
 * RequestUploadFile registers a recording and returns the server id, which UploadChank,
 * FinishUpload and CancelUpload then take as uploaded_file_id. CanLogin and GetQuota post through
 * a WebClient from GetClient, while the other calls go through PostUploader. Every call times
 * itself with a TimeCoder, logging the duration only on success, and turns any exception into a
 * logged error plus a false or zero result.
 */
using Codeplex.Data;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CloudRecorderClient
{
    class FileUploader
    {
        /// <summary>
        /// Posts username and password form-encoded to the "login" endpoint and returns the reply's
        /// "result" flag, or false when the request, the JSON parse or the member lookup throws.
        /// </summary>
        public bool CanLogin(string username, string password, string urlSuffix = "")
        {
            var tc = new TimeCoder();
            tc.Start();
            // The suffix is concatenated straight after the endpoint name with no separator, so
            // any slash or query mark must be part of urlSuffix itself.
            var url = Properties.Settings.Default.UploadBaseUrl + "login" + urlSuffix;
            var param = new System.Collections.Specialized.NameValueCollection();
            param.Add("username", username);
            param.Add("password", password);

            var client = GetClient();

            // Starts empty so the error log below still has a value when the request fails before
            // any reply arrives.
            string response = "";
            try
            {
                response = Encoding.UTF8.GetString(client.UploadValues(url, param));
                dynamic jsonObj = DynamicJson.Parse(response);
                tc.EndAndLog("CanLogin");
                // The dynamic "result" member must convert to bool; a missing or non-boolean value
                // throws and is handled by the catch.
                return jsonObj.result;
            }
            catch(Exception ex)
            {
                Program.LogError("CanLogin失敗 : " + ex.StackTrace + "\nJSON文字列 : " + response);
                return false;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reported no policy errors at all.
        /// </summary>
        private static bool OnRemoteCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        private static WebClient GetClient()
        {
            var client = new WebClient();

            // ServicePointManager is static, so this replaces the validation callback for every
            // connection in the application domain, and it is reassigned on each GetClient call.
            ServicePointManager.ServerCertificateValidationCallback
        = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);

            return client;
        }

        /// <summary>
        /// Returns (result, quota, used) from the "getQuota" endpoint; both numbers are zero when
        /// the server reports failure or any step throws.
        /// </summary>
        public Tuple<bool, int, int> GetQuota(string username, string password, string urlSuffix = "")
        {
            var tc = new TimeCoder();
            tc.Start();
            var url = Properties.Settings.Default.UploadBaseUrl + "getQuota" + urlSuffix;
            var param = new System.Collections.Specialized.NameValueCollection();
            param.Add("username", username);
            param.Add("password", password);

            var client = GetClient();

            string response = "";
            try
            {
                response = Encoding.UTF8.GetString(client.UploadValues(url, param));
                dynamic jsonObj = DynamicJson.Parse(response);
                tc.EndAndLog("GetQuota");

                // quota and used are read with int.Parse, so they must arrive as numeric strings,
                // e.g. "500" becomes 500; any other form throws and falls through to (false, 0,
                // 0).
                if (jsonObj.result)
                    return new Tuple<bool, int, int>(jsonObj.result, int.Parse(jsonObj.quota), int.Parse(jsonObj.used));
                else
                    return new Tuple<bool, int, int>(jsonObj.result, 0, 0);
            }
            catch(Exception ex)
            {
                Program.LogError("GetQuota失敗 : " + ex.StackTrace + "\nJSON文字列 : " + response);
                return new Tuple<bool, int, int>(false,0,0);
            }
        }

        /// <summary>
        /// Tells the server that all chunks of uploaded_file_id have been sent, returning the
        /// reply's "result" flag or false on any exception.
        /// </summary>
        public bool FinishUpload(string username, string password, int uploaded_file_id, string urlSuffix = "")
        {
            var tc = new TimeCoder();
            tc.Start();
            var url = Properties.Settings.Default.UploadBaseUrl + "finishUpload" + urlSuffix;
            var datas = new Dictionary<string, string>();
            datas.Add("username", username);
            datas.Add("password", password);
            datas.Add("uploaded_file_id", uploaded_file_id.ToString());

            string response = "";
            try
            {
                response = PostUploader.Upload(url, datas);
                dynamic jsonObj = DynamicJson.Parse(response);
                tc.EndAndLog("FinishUpload id:" + uploaded_file_id);

                return jsonObj.result;
            }
            catch(Exception ex)
            {
                Program.LogError("FinishUpload失敗 : " + ex.StackTrace + "\nJSON文字列 : " + response);
                return false;
            }
        }

        /// <summary>
        /// Asks the server to abandon the upload identified by uploaded_file_id; failures are
        /// logged and reported as false just as in FinishUpload.
        /// </summary>
        public bool CancelUpload(string username, string password, int uploaded_file_id, string urlSuffix = "")
        {
            var tc = new TimeCoder();
            tc.Start();
            var url = Properties.Settings.Default.UploadBaseUrl + "cancelUpload" + urlSuffix;
            var datas = new Dictionary<string, string>();
            datas.Add("username", username);
            datas.Add("password", password);
            datas.Add("uploaded_file_id", uploaded_file_id.ToString());

            string response = "";
            try
            {
                response = PostUploader.Upload(url, datas);
                dynamic jsonObj = DynamicJson.Parse(response);
                tc.EndAndLog("CancelUpload");

                return jsonObj.result;
            }
            catch (Exception ex)
            {
                Program.LogError("CancelUpload失敗 : " + ex.StackTrace + "\nJSON文字列 : " + response);
                return false;
            }
        }

        /// <summary>
        /// Sends one chunk file, read from filepath, tagged with its chank_no and filesize under
        /// uploaded_file_id, and returns whether the server accepted it.
        /// </summary>
        public bool UploadChank(string username, string password, int uploaded_file_id, string filepath, int filesize, int chank_no, string urlSuffix = "")
        {
            var tc = new TimeCoder();
            tc.Start();
            var url = Properties.Settings.Default.UploadBaseUrl + "uploadChank" + urlSuffix;
            var datas = new Dictionary<string, string>();
            datas.Add("username", username);
            datas.Add("password", password);
            // The bracketed keys nest the fields under a Chank record in the posted form data.
            datas.Add("data[Chank][uploaded_file_id]", uploaded_file_id.ToString());
            datas.Add("data[Chank][filesize]", filesize.ToString());
            datas.Add("data[Chank][chank_no]", chank_no.ToString());

            string response = "";
            try
            {
                // Unlike the other PostUploader calls, this one also passes a file path, so the
                // chunk's bytes travel with the form fields.
                response = PostUploader.Upload(url, datas, filepath);
                dynamic jsonObj = DynamicJson.Parse(response);
                tc.EndAndLog($"UploadChank id:{uploaded_file_id}({chank_no})");

                return jsonObj.result;
            }
            catch (Exception ex)
            {
                Program.LogError("UploadChank失敗 : " + ex.StackTrace + "\nJSON文字列 : " + response);
                return false;
            }
        }

        /// <summary>
        /// Registers a new recording's metadata and its planned chunk count, returning (true,
        /// server id) on success or (false, 0) when the server declines or any step throws.
        /// </summary>
        public Tuple<bool, int> RequestUploadFile(string username, string password, string filename, int length, DateTime recorded, string computerUser, string callerIdName, string callerIdNumber, string accountName, int filesize, int chank_count, string urlSuffix = "")
        {
            var tc = new TimeCoder();
            tc.Start();
            var url = Properties.Settings.Default.UploadBaseUrl + "requestUpload" + urlSuffix;

            var datas = new Dictionary<string, string>();
            datas.Add("username", username);
            datas.Add("password", password);
            datas.Add("data[UploadedFile][filename]", filename);
            datas.Add("data[UploadedFile][filesize]", filesize.ToString());
            datas.Add("data[UploadedFile][length]", length.ToString());
            // DateTime.ToString() without arguments uses the current culture, so the text sent
            // depends on the machine's regional settings.
            datas.Add("data[UploadedFile][recorded]", recorded.ToString());
            datas.Add("data[UploadedFile][computer_user]", computerUser);
            datas.Add("data[UploadedFile][called_id_name]", callerIdName);
            datas.Add("data[UploadedFile][called_id_number]", callerIdNumber);
            datas.Add("data[UploadedFile][account_name]", accountName);
            datas.Add("data[UploadedFile][chank_count]", chank_count.ToString());

            string response = "";
            try
            {
                response = PostUploader.Upload(url, datas);
                dynamic jsonObj = DynamicJson.Parse(response);
                tc.EndAndLog("RequestUploadFile");

                // The id is parsed from the reply with int.Parse, so a non-numeric id throws and
                // yields (false, 0) through the catch.
                if (jsonObj.result)
                    return new Tuple<bool, int>(jsonObj.result, int.Parse(jsonObj.id));
                else
                    return new Tuple<bool, int>(jsonObj.result, 0);
            }
            catch (Exception ex)
            {
                Program.LogError("RequestUploadFile失敗 : " + ex.StackTrace + "\nJSON文字列 : " + response);
                return new Tuple<bool, int>(false, 0);
            }
        }
    }
}
