/*
 * Sends a cabinet image to remote storage in one of two ways. sendImage uploads a file by FTP into
 * a folder named after the cabinet, creates that folder when it is not listed, and returns the
 * remote path. SendImageNode first shrinks the picture to 200 by 200 pixels with ReductionImage.
 * It then posts the picture as multipart form data to an HTTP image service whose base address
 * comes from the serverImage app setting.
 */
using System.Security.Cryptography;

using System.Threading.Tasks;

using System;
using System.IO;
using System.Drawing;
using System.Net.Http.Headers;
using System.Net.Http;
using Cyvelix.Core.Diagnostic;

namespace ManagerDAL.Manager
{
    public class ImageManager
    {
        public static async Task<string> sendImage(string nameImage, string pathImage)
        {
            try
            {
                bool isOk = false;
                JsonModel.ftp s = new JsonModel.ftp(UrlManager.serverFTPImage, "Anonymous", "");

                string[] FolderList = s.directoryListSimple("/");
                // The listing is scanned only when it has more than one entry; otherwise the
                // folder counts as missing and creation is attempted.
                if (FolderList.Length > 1)
                {
                    foreach (string item in FolderList)
                    {
                        if (item == CabinetManager.GetInfoCabinetinJson().name)
                        {
                            isOk = true;
                            break;
                        }
                    }
                }
                if (!isOk)
                {
                    s.createDirectory(CabinetManager.GetInfoCabinetinJson().name + "/");
                }
                // The returned path is relative to the FTP root, e.g. cabinet "A" and image
                // "logo.png" give "A/logo.png"; any failure returns null instead.
                string nameImgcloud = CabinetManager.GetInfoCabinetinJson().name + "/" + nameImage;
                s.upload(nameImgcloud, pathImage);
                s = null;
                return nameImgcloud;
            }
            catch (Exception ex)
            {
                JsonModel.ftp s = null;
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la copie du fichier", ex);

                return null;
            }

        }
        public static async Task<bool> SendImageNode(string NameImage, string pathImage)
        {
            try
            {

                var image = ReductionImage(pathImage);
                byte[] iconBytes;
                using (var fStream = new MemoryStream())
                {
                    image.Save(fStream, System.Drawing.Imaging.ImageFormat.Bmp);
                    iconBytes = fStream.ToArray();
                }
                HttpClient httpClient = new HttpClient();

                var requestContent = new MultipartFormDataContent();
                var imageContent = new ByteArrayContent(iconBytes);

                requestContent.Add(imageContent, "image", "Cabinet.jpg");

                var myTask = await httpClient.PostAsync((System.Configuration.ConfigurationManager.AppSettings["serverImage"] ?? "http://images-service.example:8082/Image/CyvelixRDV/") + NameImage, requestContent);
                // A non-success status throws here and is caught below, so the method returns
                // false without reading the response.
                myTask.EnsureSuccessStatusCode();
                httpClient.Dispose();

                var responseString = myTask.Content.ReadAsStringAsync().Result;
                return true;
            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Problème lors de la récupération de la liste des rdv ", ex);
                return false;
            }

        }
        /// <summary>
        /// Stretches the picture to exactly 200 by 200 without keeping its aspect ratio, e.g. 800
        /// by 400 is squeezed more horizontally than vertically. The source bitmap is disposed, and
        /// the caller owns the returned one.
        /// </summary>
        public static Bitmap ReductionImage(string pathImage)
        {
            Bitmap resized = new Bitmap(200, 200);
            using (Bitmap img = (Bitmap)Image.FromFile(pathImage))
            using (Graphics g = Graphics.FromImage(resized))
            {

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, new Rectangle(0, 0, resized.Width, resized.Height));

                return resized;
            }
        }
    }
}
