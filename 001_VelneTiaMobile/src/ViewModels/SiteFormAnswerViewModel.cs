/*
 * Holds one question of a site form together with its answer: flags saying which inputs apply
 * (yes/no/NA, notes, photos, date and time, signature) and the values entered for them. The
 * tri-state choice and the date-time panel toggle are exposed as commands. TakePhoto and PickPhoto
 * add up to MaxPhotos photos, each with its image bytes, to PhotosTaken, and DeletePhotoTaken
 * removes them. Every change to the photo list goes through UpdatePhotosTaken, which swaps in a
 * new list instance so the binding sees it and refreshes PhotosAdded.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using VelneTia.Mobile.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelneTia.Mobile.ViewModels
{
    public class SiteFormAnswerViewModel : BindableBase
    {
        /// <summary>
        /// Checked at the start of both photo methods; once three photos are held they return at
        /// once and UpdatePhotosTaken is not called.
        /// </summary>
        const int MaxPhotos = 3;

        private int _questionId;
        public int QuestionId
        {
            get { return _questionId; }
            set { SetProperty(ref _questionId, value); }
        }

        private int? _instanceAnswerId;
        public int? InstanceAnswerId
        {
            get { return _instanceAnswerId; }
            set { SetProperty(ref _instanceAnswerId, value); }
        }

        private string _question;
        public string Question
        {
            get { return _question; }
            set { SetProperty(ref _question, value); }
        }

        private bool _header;
        public bool Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        private bool _yesNoNa;
        public bool YesNoNa
        {
            get { return _yesNoNa; }
            set { SetProperty(ref _yesNoNa, value); }
        }

        private bool _yes;
        public bool Yes
        {
            get { return _yes; }
            set { SetProperty(ref _yes, value); }
        }

        private bool _no;
        public bool No
        {
            get { return _no; }
            set { SetProperty(ref _no, value); }
        }

        private bool _na;
        public bool NA
        {
            get { return _na; }
            set { SetProperty(ref _na, value); }
        }

        /// <summary>
        /// Expects the strings "Yes", "No" or "NA" as its parameter; see YesNoNaChecked.
        /// </summary>
        public DelegateCommand<object> YesNoNaCheckedCommand { get; }

        private bool _notes;
        public bool Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        private string _notesText;
        public string NotesText
        {
            get { return _notesText; }
            set { SetProperty(ref _notesText, value); }
        }

        private bool _photos;
        public bool Photos
        {
            get { return _photos; }
            set { SetProperty(ref _photos, value); }
        }

        private bool _photosAdded;
        public bool PhotosAdded
        {
            get { return _photosAdded; }
            set { SetProperty(ref _photosAdded, value); }
        }

        /// <summary>
        /// Changed in place by Add and Remove, then replaced by a copy in UpdatePhotosTaken so the
        /// change is announced.
        /// </summary>
        private List<PhotoPath> _photosTaken;
        public List<PhotoPath> PhotosTaken
        {
            get { return _photosTaken; }
            set { SetProperty(ref _photosTaken,value); }
        }

        private bool _dateTime;
        public bool DateTime
        {
            get { return _dateTime; }
            set { SetProperty(ref _dateTime, value); }
        }

        private bool _showDateTime;
        public bool ShowDateTime
        {
            get { return _showDateTime; }
            set { SetProperty(ref _showDateTime, value); }
        }
        public DelegateCommand ShowDateTimeCommand { get; }

        /// <summary>
        /// The type is written as System.DateTime because inside this class the bare name DateTime
        /// resolves to the bool property declared above.
        /// </summary>
        private System.DateTime _date;
        public System.DateTime Date
        {
            get { return _date; }
            set { SetProperty(ref _date, value); }
        }

        private System.TimeSpan _time;
        public System.TimeSpan Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        private bool _signature;
        public bool Signature
        {
            get { return _signature; }
            set { SetProperty(ref _signature, value); }
        }

        private string _signCommandText;
        public string SignCommandText
        {
            get { return _signCommandText; }
            set { SetProperty(ref _signCommandText, value); }
        }

        private string _signatureName;
        public string SignatureName
        {
            get { return _signatureName; }
            set { SetProperty(ref _signatureName, value); }
        }

        private byte[] _signatureBytes;
        public byte[] SignatureBytes
        {
            get { return _signatureBytes; }
            set { SetProperty(ref _signatureBytes, value); }
        }

        /// <summary>
        /// PhotosTaken starts as an empty list so the Count checks in the photo methods never meet
        /// null.
        /// </summary>
        public SiteFormAnswerViewModel()
        {
            SignCommandText = "Sign";
            YesNoNaCheckedCommand = new DelegateCommand<object>(YesNoNaChecked);
            ShowDateTimeCommand = new DelegateCommand(ShowDateTimeToggle);
            PhotosTaken = new List<PhotoPath>();
        }

        /// <summary>
        /// Flips the visibility flag, so each run of ShowDateTimeCommand opens or closes the
        /// date-time inputs.
        /// </summary>
        public void ShowDateTimeToggle()
        {
            ShowDateTime = !ShowDateTime;
        }

        /// <summary>
        /// Captures a photo with the camera at compression quality 80 and small size, also saving
        /// it to the album. It records the album path, the file path and the rotated image bytes.
        /// Any exception raised while capturing or reading the photo is caught and ignored, so
        /// nothing is added in that case.
        /// </summary>
        public async Task TakePhoto()
        {
            if (PhotosTaken.Count >= MaxPhotos)
                return;

            try
            {
                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Small,
                    SaveToAlbum = true,
                    SaveMetaData = true
                });
                PhotoPath path = new PhotoPath()
                {
                    AlbumPath = mediaFile.AlbumPath,
                    Path = mediaFile.Path,
                };
                // Copies the rotated image into memory so Bytes keeps its own array; both streams
                // are disposed when their using blocks end.
                using (var stream = new MemoryStream())
                {
                    using (var rotated = mediaFile.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(stream);
                    path.Bytes = stream.ToArray();
                }

                PhotosTaken.Add(path);
            }
            catch { }
            // Runs whether or not the add succeeded, so PhotosAdded always matches the list after
            // an attempt under the cap.
            UpdatePhotosTaken();
        }

        /// <summary>
        /// Works like TakePhoto but picks an existing image from the gallery, and sets no
        /// SaveToAlbum option.
        /// </summary>
        public async Task PickPhoto()
        {
            if (PhotosTaken.Count >= MaxPhotos)
                return;

            try
            {
                var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                {
                    CompressionQuality = 80,
                    PhotoSize = PhotoSize.Small,
                    SaveMetaData = true
                });
                PhotoPath path = new PhotoPath()
                {
                    AlbumPath = mediaFile.AlbumPath,
                    Path = mediaFile.Path,
                };
                using (var stream = new MemoryStream())
                {
                    using (var rotated = mediaFile.GetStreamWithImageRotatedForExternalStorage()) rotated.CopyTo(stream);
                    path.Bytes = stream.ToArray();
                }

                PhotosTaken.Add(path);
            }
            catch { }
            UpdatePhotosTaken();
        }

        /// <summary>
        /// Sets all three flags on every recognised value so exactly one of them is true
        /// afterwards. For example "No" gives Yes false, No true and NA false. A non-string
        /// parameter, or any other string, leaves the flags unchanged.
        /// </summary>
        private void YesNoNaChecked(object item)
        {
            if (!(item is string itemString))
                return;

            switch (itemString)
            {
                case "Yes":
                    {
                        Yes = true;
                        No = false;
                        NA = false;
                    }
                    break;
                case "No":
                    {
                        Yes = false;
                        No = true;
                        NA = false;
                    }
                    break;
                case "NA":
                    {
                        Yes = false;
                        No = false;
                        NA = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Matches on Path and removes only the first match. When nothing matches, neither the list
        /// nor PhotosAdded changes.
        /// </summary>
        public void DeletePhotoTaken(string path)
        {
            var photo = PhotosTaken.FirstOrDefault(p => p.Path == path);
            if (photo != null)
            {
                PhotosTaken.Remove(photo);
                UpdatePhotosTaken();
            }
        }

        private void UpdatePhotosTaken()
        {
            // List<T> raises no change events, so in-place edits would go unseen by the view. A
            // new instance is a different reference, so SetProperty raises PropertyChanged. For
            // example, after two photos PhotosAdded is true; after both are deleted it turns
            // false.
            PhotosTaken = new List<PhotoPath>(PhotosTaken);
            PhotosAdded = PhotosTaken != null && PhotosTaken.Count > 0;
        }
    }
}
