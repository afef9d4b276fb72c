using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views.Attributes;

namespace BearingChecker.Droid
{
    /// <summary>
    /// Finds, for each view model, the fragment of the assembly that shows it: an MvxFragment with
    /// a fragment presentation attribute.
    /// </summary>
    public class FragmentTypeLookup : IFragmentTypeLookup
    {
        private readonly Dictionary<Type, Type> _fragmentTypes;

        public FragmentTypeLookup(Assembly pAssembly)
        {
            _fragmentTypes = pAssembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetCustomAttribute<MvxFragmentPresentationAttribute>() != null)
                .Where(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(MvxFragment<>))
                .ToDictionary(t => t.BaseType.GetGenericArguments()[0]);
        }

        public bool TryGetFragmentType(Type viewModelType, out Type fragmentType)
        {
            return _fragmentTypes.TryGetValue(viewModelType, out fragmentType);
        }
    }
}
