/*
 * Bindable wrapper for a chat message. Every property raises change notification through
 * SetPropertyChanged, and SetModel copies a Message model in. Setting Icon also works out IconUrl.
 * Two commands are created lazily and broadcast taps through MessagingCenter. Time exposes
 * TimeStamp to meet ITimeEntity, so timeline bases can sort and page messages by it.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using Belralio.Model;
using System;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class MessageViewModel : BaseViewModel, ITimeEntity
    {
        private string _id;
        private string _chatId;
        private string _description;
        private string _userId;
        private string _iconUrl;
        private string _icon;
        private string _channelName;
        private string _channelCode;
        private string _avatarColor;
        private DateTime _timeStamp;
        private Command _itemTappedCommand;
        private Command _openChannel;

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetPropertyChanged(ref _id, value);
            }
        }

        public string ChatId
        {
            get
            {
                return _chatId;
            }
            set
            {
                SetPropertyChanged(ref _chatId, value);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetPropertyChanged(ref _description, value);
            }
        }

        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                SetPropertyChanged(ref _userId, value);
            }
        }

        public string IconUrl
        {
            get
            {
                return _iconUrl;
            }
            set
            {
                SetPropertyChanged(ref _iconUrl, value);
            }
        }

        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                SetPropertyChanged(ref _icon, value);
                // IconUrl is recomputed on every Icon set: null or empty gives "profile.png", and
                // anything else goes through GetContentFileUrl. A value assigned to IconUrl
                // directly is therefore overwritten by the next Icon set.
                IconUrl = string.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        public string ChannelName
        {
            get
            {
                return _channelName;
            }
            set
            {
                SetPropertyChanged(ref _channelName, value);
            }
        }

        public string ChannelCode
        {
            get
            {
                return _channelCode;
            }
            set
            {
                SetPropertyChanged(ref _channelCode, value);
            }
        }

        public string AvatarColor
        {
            get
            {
                return _avatarColor;
            }
            set
            {
                SetPropertyChanged(ref _avatarColor, value);
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return _timeStamp;
            }
            set
            {
                SetPropertyChanged(ref _timeStamp, value);
            }
        }

        /// <summary>
        /// Read-only alias of TimeStamp, required by ITimeEntity; timeline bases read it as the key
        /// for ordering and paging.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return TimeStamp;
            }
        }

        public Command ItemTappedCommand
        {
            get
            {
                // Created on first access and then cached, so bindings get the same Command
                // instance each time. A tap publishes "MessageTapped" with this view model as the
                // sender.
                return _itemTappedCommand ?? (_itemTappedCommand = new Command(() =>
                {
                    MessagingCenter.Send(this, "MessageTapped");
                }));
            }
        }

        public Command OpenChannel
        {
            get
            {
                // Publishes "OpenChannelAction" with the application object as sender and
                // ChannelCode as argument. ChannelCode is read when the command runs, not when it
                // is created.
                return _openChannel ?? (_openChannel = new Command(() =>
                {
                    MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", ChannelCode);
                }));
            }
        }

        public MessageViewModel()
        {
        }

        public MessageViewModel(Message message)
        {
            SetModel(message);
        }

        /// <summary>
        /// Builds a placeholder that carries only an Id; every other field keeps its default.
        /// </summary>
        public MessageViewModel(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Assigns each field through its property setter so each one raises change notification.
        /// Going through the Icon setter also refreshes IconUrl.
        /// </summary>
        public void SetModel(Message message)
        {
            AvatarColor = message.AvatarColor;
            Id = message.Id;
            Icon = message.Icon;
            ChannelCode = message.ChannelCode;
            ChannelName = message.ChannelName;
            TimeStamp = message.TimeStamp;
            ChatId = message.ChatId;
            Description = message.Description;
            UserId = message.UserId;
        }
    }
}
