/*
 * Wraps a single RestSharp client that sends GET, PUT, POST (JSON or raw file bytes) and DELETE
 * requests to a projector and returns the raw responses. The constructor changes process-wide
 * ServicePointManager settings: it forces TLS 1.2 and installs a certificate callback that reads
 * the shared static client. CreateClient must run before any other member, because the
 * authenticator methods and every request method dereference that static client. Digest
 * credentials can be set and cleared between requests. Each request method builds a new
 * RestRequest, runs it asynchronously with the caller's cancellation token, and returns the
 * response without checking its status.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using System.Xml.Serialization;
using RestSharp.Authenticators;
using RestSharp.Authenticators.Digest;
using System.IO;
using System.Threading;
using Microsoft.WindowsAPICodePack.Shell;

namespace ContentsManagementApp.Model
{
    /// <summary>
    /// Every instance shares the one static client, so a CreateClient call from any instance
    /// redirects all later requests and changes which host the certificate callback accepts.
    /// </summary>
    public class HttpConectionService
    {
        /// <summary>
        /// プロトコル
        /// </summary>
        public string Protocol{ get; set;}

        /// <summary>
        /// APIバーション
        /// </summary>
        public string ApiVersion {get; set;}

        /// <summary>
        /// 送信するHTTPクライアント
        /// </summary>
        static RestClient httpClient;

        /// <summary>
        /// These assignments apply to every HttpWebRequest in the process, not only to this client,
        /// and each new instance replaces the callback again.
        /// </summary>
        public HttpConectionService()
        {
            //プロトコル種別TLC1.2対応
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            //SSL接続設定(オンボロンオフグで変更)
            //検証に通った証明書と、接続先プロジェクタの証明書を受け入れるように設定
            ServicePointManager.ServerCertificateValidationCallback =
                delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    // A certificate with policy errors is still accepted when the request's host
                    // matches the current client's BaseUrl host, compared case-insensitively;
                    // before CreateClient runs, the static client is null and only error-free
                    // certificates pass.
                    return sslPolicyErrors == SslPolicyErrors.None
                        || (httpClient != null && httpClient.BaseUrl != null && sender is HttpWebRequest request
                            && string.Equals(request.RequestUri.Host, httpClient.BaseUrl.Host, StringComparison.OrdinalIgnoreCase));
                };
        }

        /// <summary>
        /// RestClientのインスタンス初期化を行います。
        /// </summary>
        /// <param name="_destProjectorInfo">送信先プロジェクタ情報</param>
        public void CreateClient(NetworkProjectorInfo _destProjectorInfo)
        {
            // Protocol is joined to the address by plain concatenation, so it must already include
            // the scheme separator; replacing the client also drops any authenticator set on the
            // previous one.
            httpClient = new RestClient(Protocol + _destProjectorInfo.IpAddress);
            //ファイルストリームのアップロードエラー回避のため、AllowWriteStreamBufferingをfalseに設定
            httpClient.ConfigureWebRequest( (HttpWebRequest x) => 
            {
                // The callback runs for each underlying HttpWebRequest this client creates, so it
                // also covers the binary uploads made by PostBinaryAsync.
                x.AllowWriteStreamBuffering = false;
            } );
        }

        /// <summary>
        /// Digest認証設定
        /// </summary>
        public void SetAuthenticateDigest(NetworkProjectorInfo _destProjectorInfo)
        {
            // The credentials stay on the shared client for every later request until
            // UnsetAuthenticateDigest is called or CreateClient replaces the client.
            httpClient.Authenticator = new DigestAuthenticator(_destProjectorInfo.UserName, _destProjectorInfo.Password);
        }
        /// <summary>
        /// Digest認証解除
        /// </summary>
        public void UnsetAuthenticateDigest()
        {
            // This throws if CreateClient has not run yet, since the static client is still null.
            if(httpClient.Authenticator != null)
            {
                httpClient.Authenticator = null;
            }
            
        }
        /// <summary>
        /// HTTP GETで取得する
        /// </summary>
        /// <param name="_url">対象URL</param>
        /// <param name="_cancelToken">キャンセルトークン</param>
        /// <returns>応答データ</returns>
        public async Task<IRestResponse> GetAsync(string _url, CancellationTokenSource _cancelToken)
        {
            // _url is resolved against the client's base address, so it is usually a path relative
            // to the projector.
            RestRequest request = new RestRequest(_url, Method.GET);

            // Cancelling the token source ends the wait; the response is returned unchecked, so
            // the caller must inspect its status and error fields.
            return await httpClient.ExecuteTaskAsync(request, _cancelToken.Token);
        }

        /// <summary>
        /// HTTP PUTで取得する
        /// </summary>
        /// <param name="_url">対象URL</param>
        /// <param name="_data">送信データ(json化済)</param>
        /// <param name="_cancelToken">キャンセルトークン</param>
        /// <returns>応答データ</returns>
        public async Task<IRestResponse> PutAsync(string _url, string _data, CancellationTokenSource _cancelToken)
        {
            // The JSON string is sent as-is and is not serialized again here; the body parameter's
            // name gives the content type.
            RestRequest request = new RestRequest(_url, Method.PUT);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", _data, ParameterType.RequestBody);

            return await httpClient.ExecuteTaskAsync(request, _cancelToken.Token);
        }

        /// <summary>
        /// HTTP POSTで取得する
        /// </summary>
        /// <param name="_url">対象URL</param>
        /// <param name="_data">送信データ(json化済)</param>
        /// <param name="_cancelToken">キャンセルトークン</param>
        /// <returns>応答データ</returns>
        public async Task<IRestResponse> PostJsonAsync(string _url, string _data, CancellationTokenSource _cancelToken)
        {
            // Same body handling as PutAsync; only the HTTP method differs.
            RestRequest request = new RestRequest(_url, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", _data, ParameterType.RequestBody);

            return await httpClient.ExecuteTaskAsync(request, _cancelToken.Token);
        }

        /// <summary>
        /// HTTP Binary POSTで取得する
        /// </summary>
        /// <param name="_url">対象URL</param>
        /// <param name="_path">送信するファイルのパス</param>
        /// <param name="_cancelToken">キャンセルトークン</param>
        /// <returns>応答データ</returns>
        public async Task<IRestResponse> PostBinaryAsync(string _url, string _path, CancellationTokenSource _cancelToken)
        {
            // The explicit header marks the body as raw bytes instead of form or JSON data.
            RestRequest request = new RestRequest(_url, Method.POST);
            //Bynary送信設定
            request.AddHeader("Content-Type", "application/octet-stream");

            // The whole file is loaded into memory, and a missing or locked file throws here
            // before any request is sent.
            byte[] data = File.ReadAllBytes(_path);
            //ファイルの内容をリクエストボディとして設定する
            Parameter parameter = new Parameter(Path.GetFileName(_path), data, ParameterType.RequestBody);
            // The parameter is added straight to the collection, with the file name as its name
            // and the bytes as the body.
            request.Parameters.Add(parameter);

            // No Content-Length or chunking is set here; that is left to the library and the
            // unbuffered-stream setting from CreateClient.
            return await httpClient.ExecuteTaskAsync(request, _cancelToken.Token);
        }

        /// <summary>
        /// HTTP DELELTEで取得する
        /// </summary>
        /// <param name="_url">対象URL</param>
        /// <param name="_cancelToken">キャンセルトークン</param>
        /// <returns>応答データ</returns>
        public async Task<IRestResponse> DeleteAsync(string _url, CancellationTokenSource _cancelToken)
        {
            // No body is attached; cancellation and response handling are the same as in GetAsync.
            RestRequest request = new RestRequest(_url, Method.DELETE);
            return await httpClient.ExecuteTaskAsync(request, _cancelToken.Token);
        }
    }
}
