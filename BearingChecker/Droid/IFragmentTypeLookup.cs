/*
 * Maps a view-model type to its fragment type, reporting whether one exists.
 */
using System;

namespace BearingChecker.Droid
{
    public interface IFragmentTypeLookup
    {
        bool TryGetFragmentType(Type viewModelType, out Type fragmentType);
    }
}
