/*
 * Pairs a button id with its Guid hash, the same pair ButtonInfo carries.
 */
using System;

namespace Garvifen.Common.BusinessObjects
{
    public class ButtonHash
    {
        public int ButtonId { get; set; }
        public Guid Hash { get; set; }
    }
}
