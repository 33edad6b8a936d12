using System;

namespace evdaro.NetworkCommunication.Ftp
{
    /// <summary>
    /// One FTP host to upload to. The user and password travel in the address, as the upload
    /// request sets no credentials of its own.
    /// </summary>
    [Serializable]
    public class FtpSettings
    {
        public string Host { get; set; } = "";
        public int Port { get; set; } = 21;
        public string User { get; set; } = "anonymous";
        public string Password { get; set; } = "";
        public string RemoteDirectory { get; set; } = "";

        public Uri GetUri(string fileName)
        {
            var builder = new UriBuilder("ftp", Host, Port) { UserName = Uri.EscapeDataString(User), Password = Uri.EscapeDataString(Password) };
            builder.Path = (RemoteDirectory ?? "").Trim('/') + "/" + fileName;
            return builder.Uri;
        }
    }
}
