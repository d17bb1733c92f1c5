/*
 * Takes a photo with the camera or picks one from the gallery through the CrossMedia plugin, then
 * keeps the result in three forms: the plugin's stream, a byte array and a base64 string.
 * TakePhoto or PickPhoto must succeed before the To* accessors have anything to return, and each
 * later success replaces the stored image. Size and quality settings apply to the next capture or
 * pick.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace mibeTec.Services
{
    public class MediaService
    {

        #region Variables

        private Stream imageStream;
        private byte[] byteStream;
        private string imageStreamBase64;
        /// <summary>
        /// Quality and size are passed to the plugin on each capture or pick until changed with the
        /// setters below.
        /// </summary>
        private int compressionQuality = 95;
        private PhotoSize photoSize = PhotoSize.Medium;

        #endregion



        #region Methods

        /* ---- Configs */

        public void SetCompressionQuality(int CompressionQuality)
        {
            compressionQuality = CompressionQuality;
        }

     
        public void SetPhotoSize(PhotoSize  PhotoSize)
        {
            photoSize = PhotoSize;
        }

        /* ---- Actions */

        /// <summary>
        /// Tira uma foto caso haja câmera disponível.
        /// </summary>
        public async Task<bool> TakePhoto()
        {
            // Needs both a camera and take-photo support; otherwise it throws instead of returning
            // false.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = photoSize,
                    CompressionQuality = compressionQuality
                });

                // A null file (nothing captured) returns false and leaves the stored image as it
                // was.
                if (mediaFile == null) return false;

                imageStream = mediaFile.GetStream();
                // Copies the whole file, however many reads the stream needs.
                var memoria = new MemoryStream();
                await imageStream.CopyToAsync(memoria);
                byteStream = memoria.ToArray();
                imageStreamBase64 = Convert.ToBase64String(byteStream);

                return true;
            }
            else
            {
                throw new Exception("Não há câmera disponível.");
            }
        }

        /// <summary>
        ///  Abre a galeria de fotos do telefone (acesso deve ser concedido pelo usuário).
        /// </summary>
        public async Task<bool> PickPhoto()
        {
            // Without pick support this throws; a null file (nothing chosen) returns false.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                var mediaFile = await CrossMedia.Current.PickPhotoAsync(
                    new PickMediaOptions
                    {
                        PhotoSize = photoSize,
                        CompressionQuality = compressionQuality
                    });

                if (mediaFile == null) return false;

                imageStream = mediaFile.GetStream();
                var memoria = new MemoryStream();
                await imageStream.CopyToAsync(memoria);
                byteStream = memoria.ToArray();
                imageStreamBase64 = Convert.ToBase64String(byteStream);

                return true;
            }
            else
            {
                throw new Exception("Necessária permissão para acessar galeria.");
            }
        }

        /* ---- Return types */

        public string ToBase64()
        {
            return imageStreamBase64;
        }
        public byte[] ToByteArray()
        {
            return byteStream;
        }

        /// <summary>
        /// The copy in the capture methods has already read this stream, so its position sits at
        /// the end.
        /// </summary>
        public Stream ToStream()
        {
            return imageStream;
        }
        /// <summary>
        /// Before any capture the base64 string is null and FromBase64String throws
        /// ArgumentNullException.
        /// </summary>
        public MemoryStream ToMemoryStream()
        {
            return new MemoryStream(Convert.FromBase64String(imageStreamBase64));
        }
        /// <summary>
        /// Decodes lazily, so the same null case fails only when the image asks for its stream.
        /// </summary>
        public ImageSource ToImageSource()
        {
            return ImageSource.FromStream(() =>
               new MemoryStream(Convert.FromBase64String(imageStreamBase64)));
        }

        #endregion

    }
}
