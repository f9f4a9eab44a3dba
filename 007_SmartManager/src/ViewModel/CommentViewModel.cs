/*
 * Turns a Comment into a display row by copying its author, text and agree mark, and converting
 * its time to local time. The author's photo and color come from the local Realm user cache in one
 * constructor and from a passed User in the other. Status drives the derived properties:
 * StatusImage decides HasStatus and StatusColumnWidth. BackgroundColor checks Status and then
 * IsMy. These derived values are computed on each read.
 */
using System;
using System.Linq;
using Common.CoreStandard.Model;
using Common.CoreStandard.ViewModel;
using SmartManager.Helpers;
using SmartManager.Model;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class CommentViewModel : DetailViewModel
    {
        public CommentViewModel() : base()
        {

        }
        /// <summary>
        /// Finds the author in the local Realm store by Id. If there is no match, UserPhoto and
        /// UserColor stay null, whereas the other constructor falls back to defaults.
        /// </summary>
        public CommentViewModel(Comment comment) : this()
        {
            UserId = comment.UserId;
            UserName = comment.UserName;
            // LocalDateTime shifts the stored offset time into the device's local zone.
            AddDate = comment.DateOffset.LocalDateTime;
            Message = comment.Message;
            Status = comment.IsAgree;
            UserInfo userInfo = RealmHelper.GetInstance().All<UserInfo>().FirstOrDefault(u => u.Id == comment.UserId);
            var user = userInfo?.ToUser();
            if (user != null)
            {
                UserPhoto = user.PhotoUrl;
                UserColor = user.Color;
            }
            
        }
        public CommentViewModel(Comment comment, User user) : this()
        {
            UserId = comment.UserId;
            UserName = comment.UserName;
            AddDate = comment.DateOffset.LocalDateTime;
            Message = comment.Message;
            Status = comment.IsAgree;
            // A null user gets the bundled default picture and a fixed grey color, so the row
            // always has a photo and a color.
            if (user != null)
            {
                UserPhoto = user.PhotoUrl;
                UserColor = user.Color;
            }
            else
            {
                UserPhoto = "profile.png";
                UserColor = "#949AA5";
            }
        }

        private string _userId;
        public string UserId
        {
            get { return _userId; }
            set { SetPropertyChanged(ref _userId, value); }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetPropertyChanged(ref _userName, value); }
        }

        private string _userPhoto;
        public string UserPhoto
        {
            get { return _userPhoto; }
            set { SetPropertyChanged(ref _userPhoto, value); }
        }

        private string _userColor;
        public string UserColor
        {
            get { return _userColor; }
            set { SetPropertyChanged(ref _userColor, value); }
        }

        private DateTime _addDate;
        public DateTime AddDate
        {
            get { return _addDate; }
            set { SetPropertyChanged(ref _addDate, value); }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { SetPropertyChanged(ref _message, value); }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { SetPropertyChanged(ref _status, value); }
        }

        public bool IsMy
        {
            // Compares ignoring letter case, so ids "AB1" and "ab1" count as the same author.
            get { return UserId.Equals(Settings.CurrentUser.Id, StringComparison.OrdinalIgnoreCase); }
        }

        public string StatusImage
        {
            get {
                // A null or empty Status shows no icon.
                if (string.IsNullOrEmpty(Status))
                    return "";
                // Only "+" gives the green icon; any other non-empty value, not just "-", gives
                // the failed icon.
                return Status == "+" ? "ok_green.png" : "failed.png";
            }

    }
        public double StatusColumnWidth
        {
            get
            {
                // The column is 40 wide when an icon is shown and 0 otherwise, which collapses it.
                if (string.IsNullOrEmpty(StatusImage))
                    return 0;
                return 40;
            }
        }

        public bool HasStatus
        {
            get
            {
                return !string.IsNullOrEmpty(StatusImage);
            }
        }

        public Color BackgroundColor
        {
            get {
                // Agreement colors take precedence over authorship, so the user's own comment
                // marked "+" is still green.
                if (Status == "+")
                    return Color.FromHex("#C9FFC9");
                if (Status == "-")
                    return Color.FromHex("#FFE8E8");
                // Comments without a mark are colored by author, using the application resources
                // "CommentInColor" and "CommentOutColor".
                if (!IsMy)
                    return (Color)Common.CoreStandard.ApplicationBase.Current.Resources["CommentInColor"];
                return (Color)Common.CoreStandard.ApplicationBase.Current.Resources["CommentOutColor"];
            }
        }
    }
}
