/*
 * Holds the downloaded image list and the time of the next update check, and each raises
 * PropertyChanged when it is replaced. Storage excludes this object from the XML file, so both
 * values start from their defaults each run.
 */
using System;
using System.Collections.Generic;
using Galdelin.Kiosk.Modules.LocalStorage.StorageMembers.BaseMember;
using LocalStorage.StorageMembers.BaseMember;

namespace Galdelin.Kiosk.Modules.LocalStorage.StorageMembers
{
    /// <summary>
    /// изображения для таймерного окна
    /// </summary>
    public class ProzoraImages : BaseStorageMember
    {
        private List<ImageInfo> _images = new List<ImageInfo>();
        /// <summary>
        /// Defaults to DateTime.MinValue, which is earlier than any real time.
        /// </summary>
        private DateTime _nextUpdateTime;

        /// <summary>
        /// скачанные изображения
        /// </summary>
        public List<ImageInfo> Images
        {
            get => _images;
            set
            {
                // Only replacing the list notifies; adding to it or removing from it raises
                // nothing.
                _images = value;
                NotifyPropertyChanged("Images");
            }
        }

        /// <summary>
        /// том время когда можно проверить обновления
        /// </summary>
        public DateTime NextUpdateTime
        {
            get => _nextUpdateTime;
            set
            {
                _nextUpdateTime = value;
                NotifyPropertyChanged("NextUpdateTime");
            }
        }
    }
}
