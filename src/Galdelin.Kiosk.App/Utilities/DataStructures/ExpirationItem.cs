/*
 * Wraps one value with an expiry time, which is set to the local time plus
 * CacheExpirationTimeMinutes each time Value is assigned. Once that time has passed, IsValid
 * returns false and Value reads as default.
 */
using System;

namespace Utilities.DataStructures
{
    public class ExpirationItem<T>
    {
        private DateTime _expirationTime;
        private T _value;

        public T Value
        {
            get => IsValid() ? _value : default;
            set
            {
                _value = value;
                RefreshExpirationTime();
            }
        }

        public bool IsValid()
        {
            // The comparison is inclusive, so an item is still valid at the exact moment of
            // expiry.
            return _expirationTime >= DateTime.Now;
        }

        public void RefreshExpirationTime(int expirationTimeMinutes = PersonalAreaConstants.CacheExpirationTimeMinutes)
        {
            _expirationTime = DateTime.Now.AddMinutes(expirationTimeMinutes);
        }
    }
}
