/*
 * Image cache that can be cleared or filled and checked, with a brush for missing images.
 */
using System;
using System.Drawing;

namespace Interfaces.Repository
{
    public interface ICachedImageRepository
    {
        void ClearCache();

        void CacheAndValidateIntergity(Action completeCallback = null);

        Brush NoImageBrush { get; }
    }
}
