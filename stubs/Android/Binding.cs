// Stand-in for MvvmCross 5's data binding (MvvmCross.Binding.*) and its Android views (MvvmCross.Binding.Droid.*,
// MvvmCross.Droid.Support.V7.RecyclerView): binding contexts, local:MvxBind and fluent binding sets, source paths
// followed through INotifyPropertyChanged at every level, named converters, custom target factories, the special
// targets, two-way Checked and EditText Text, and list views that inflate an item template per item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding
    {
        Type TargetType { get; }
        void SetValue(object value);
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator) where TView : class;
    }

    internal sealed class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly List<(Type View, string Name, Func<object, IMvxTargetBinding> Create)> _factories = new List<(Type, string, Func<object, IMvxTargetBinding>)>();

        public void RegisterCustomBindingFactory<TView>(string customName, Func<TView, IMvxTargetBinding> creator) where TView : class
            => _factories.Add((typeof(TView), customName, view => creator((TView)view)));

        internal IMvxTargetBinding Create(object target, string name)
            => _factories.Where(f => f.Name == name && f.View.IsInstanceOfType(target)).Select(f => f.Create(target)).FirstOrDefault();
    }
}

namespace MvvmCross.Binding.Droid.Target
{
    public abstract class MvxAndroidTargetBinding : IMvxTargetBinding
    {
        protected MvxAndroidTargetBinding(object target) { Target = target; }

        protected object Target { get; }

        public abstract Type TargetType { get; }

        public void SetValue(object value) => SetValueImpl(Target, value);

        protected abstract void SetValueImpl(object target, object value);
    }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<MvxBinding> _bindings = new List<MvxBinding>();
        private object _dataContext;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings.ToList())
                    binding.SetSource(value);
            }
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.SetSource(null);
            _bindings.Clear();
        }

        internal void Add(MvxBinding binding)
        {
            _bindings.Add(binding);
            binding.SetSource(_dataContext);
        }

        /// <summary>"Target Path, Converter=Name, ConverterParameter=V; Target2 Path2".</summary>
        internal void AddBindings(object target, string text)
        {
            foreach (var spec in MvxBinding.Split(text, ';'))
            {
                try
                {
                    Add(MvxBinding.Parse(target, spec));
                }
                catch (Exception e)
                {
                    AndroidHost.Warn($"binding \"{spec.Trim()}\" on {target.GetType().Name}: {e.Message}");
                }
            }
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner) where TOwner : class, IMvxBindingContextOwner
            => new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner _owner;
        private readonly List<MvxFluentBindingDescription> _descriptions = new List<MvxFluentBindingDescription>();

        internal MvxFluentBindingDescriptionSet(TOwner owner) { _owner = owner; }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target) where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            // A description without For has a null target name, so the MvxBinding constructor
            // throws here, where MvvmCross falls back to the view's default target property.
            foreach (var d in _descriptions)
                ((MvxBindingContext)_owner.BindingContext).Add(new MvxBinding(d.Target, d.TargetName, d.SourcePath, null, null));
        }
    }

    public abstract class MvxFluentBindingDescription
    {
        internal object Target { get; set; }
        internal string TargetName { get; set; }
        internal string SourcePath { get; set; }

        internal static string PathOf(LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            var names = new List<string>();
            for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
                names.Insert(0, member.Member.Name);
            return string.Join(".", names);
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : MvxFluentBindingDescription where TTarget : class
    {
        internal MvxFluentBindingDescription(TTarget target) { Target = target; }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            TargetName = PathOf(targetProperty);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePath)
        {
            SourcePath = PathOf(sourcePath);
            return this;
        }

        /// <summary>
        /// OneWay changes nothing in this stub: Checked and EditText Text bindings made through a
        /// set still write back to the source, unlike MvvmCross, where OneWay stops the
        /// view-to-source direction.
        /// </summary>
        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => this;
    }

    /// <summary>
    /// One binding: the value at the source path, through the converter, to the target; back from the view for
    /// Checked and EditText's Text.
    /// </summary>
    internal sealed class MvxBinding
    {
        private readonly object _target;
        private readonly string _name;
        private readonly string[] _path;
        private readonly IMvxValueConverter _converter;
        private readonly object _parameter;
        private readonly IMvxTargetBinding _custom;
        private readonly PropertyInfo _property;
        private readonly Type _targetType;
        private readonly List<Action> _detach = new List<Action>();
        private object _root;
        private ICommand _command;
        private bool _pushing;

        internal MvxBinding(object target, string name, string path, IMvxValueConverter converter, object parameter)
        {
            _target = target;
            _name = name;
            _path = string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
            _converter = converter;
            _parameter = parameter;
            _custom = (Mvx.Resolve<IMvxTargetBindingFactoryRegistry>() as MvxTargetBindingFactoryRegistry)?.Create(target, name);
            switch (_custom != null ? "custom" : name)
            {
                case "custom": _targetType = _custom.TargetType; break;
                case "Click":
                    ((View)target).Click += (s, e) =>
                    {
                        if (_command != null && _command.CanExecute(null))
                            _command.Execute(null);
                    };
                    _targetType = typeof(ICommand);
                    break;
                case "Bitmap": _targetType = typeof(Bitmap); break;
                case "DrawableName": _targetType = typeof(string); break;
                case "DrawableId": _targetType = typeof(int); break;
                case "TextColor":
                case "BackgroundColor": _targetType = typeof(Color); break;
                default:
                    _property = Property(target, name) ?? throw new MissingMemberException(target.GetType().Name, name);
                    _targetType = _property.PropertyType;
                    break;
            }
            if (name == "Checked" && target is CompoundButton button)
                button.CheckedChange += (s, e) => Back(button.Checked);
            if (name == "Text" && target is EditText field)
                field.TextChanged += (s, e) => Back(field.Text);
        }

        internal static MvxBinding Parse(object target, string spec)
        {
            var parts = Split(spec, ',');
            var words = parts[0].Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            IMvxValueConverter converter = null;
            object parameter = null;
            foreach (var part in parts.Skip(1))
            {
                var pair = part.Split(new[] { '=' }, 2);
                string value = pair.Length > 1 ? pair[1].Trim() : "";
                // Only Converter and ConverterParameter are read; other keys such as Mode or
                // FallbackValue are ignored here, unlike MvvmCross.
                switch (pair[0].Trim())
                {
                    case "Converter": converter = Mvx.Resolve<IMvxValueConverterLookup>().Find(value); break;
                    case "ConverterParameter": parameter = ParseParameter(value); break;
                }
            }
            return new MvxBinding(target, words[0], words.Length > 1 ? words[1].Trim() : "", converter, parameter);
        }

        /// <summary>An integer becomes a boxed long, a quoted or bare word a string.</summary>
        private static object ParseParameter(string value)
        {
            if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number : (object)value;
        }

        /// <summary>Splits on the separator outside quotes.</summary>
        internal static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote == '\0' && (c == '\'' || c == '"'))
                    quote = c;
                else if (c == quote)
                    quote = '\0';
                if (c == separator && quote == '\0')
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            parts.Add(current.ToString());
            return parts.Where(p => p.Trim() != "").ToList();
        }

        private static PropertyInfo Property(object owner, string name)
            => owner.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        internal void SetSource(object root)
        {
            foreach (var detach in _detach)
                detach();
            _detach.Clear();
            _root = root;
            if (root == null)
            {
                _command = null;
                return;
            }
            object current = root;
            for (int i = 0; i < _path.Length && current != null; i++)
            {
                string part = _path[i];
                if (current is INotifyPropertyChanged source)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == part)
                            SetSource(_root);
                    };
                    source.PropertyChanged += handler;
                    _detach.Add(() => source.PropertyChanged -= handler);
                }
                current = Property(current, part)?.GetValue(current);
            }
            Push();
        }

        /// <summary>False when the path is broken: a null on the way or a missing property.</summary>
        private bool TryRead(out object value)
        {
            value = _root;
            foreach (var part in _path)
            {
                var property = value == null ? null : Property(value, part);
                if (property == null)
                {
                    if (value != null)
                        AndroidHost.Warn($"binding {_name}: {value.GetType().Name} has no property {part}");
                    return false;
                }
                value = property.GetValue(value);
            }
            return true;
        }

        private void Push()
        {
            if (!TryRead(out var value))
                return;
            try
            {
                _pushing = true;
                if (_converter != null)
                    value = _converter.Convert(value, _targetType, _parameter, CultureInfo.CurrentUICulture);
                Set(value);
            }
            catch (Exception e)
            {
                AndroidHost.Warn($"binding {_name} {string.Join(".", _path)} on {_target.GetType().Name}: {e.GetType().Name}: {e.Message}");
            }
            finally
            {
                _pushing = false;
            }
        }

        private void Set(object value)
        {
            if (_custom != null)
            {
                _custom.SetValue(value);
                return;
            }
            switch (_name)
            {
                case "Click": _command = value as ICommand; return;
                case "Bitmap": ((ImageView)_target).SetImageBitmap((Bitmap)value); return;
                case "DrawableId": ((ImageView)_target).SetImageResource((int)value); return;
                case "TextColor": ((TextView)_target).SetTextColor((Color)value); return;
                case "BackgroundColor": ((View)_target).SetBackgroundColor((Color)value); return;
                case "DrawableName":
                    var image = (ImageView)_target;
                    int id = image.Context.Resources.GetIdentifier((string)value, "drawable", image.Context.PackageName);
                    if (id == 0)
                        throw new KeyNotFoundException("no drawable named " + value);
                    image.SetImageResource(id);
                    return;
            }
            _property.SetValue(_target, Coerce(value, _targetType));
        }

        /// <summary>The view's value, through ConvertBack, to the last property of the path, when it can be written.</summary>
        private void Back(object value)
        {
            if (_pushing || _root == null || _path.Length == 0)
                return;
            object owner = _root;
            foreach (var part in _path.Take(_path.Length - 1))
                if ((owner = owner == null ? null : Property(owner, part)?.GetValue(owner)) == null)
                    return;
            var property = Property(owner, _path[_path.Length - 1]);
            if (property?.SetMethod == null || !property.SetMethod.IsPublic)
                return;
            try
            {
                if (_converter != null)
                    value = _converter.ConvertBack(value, property.PropertyType, _parameter, CultureInfo.CurrentUICulture);
                property.SetValue(owner, Coerce(value, property.PropertyType));
            }
            catch (Exception e)
            {
                AndroidHost.Warn($"binding {_name} back to {string.Join(".", _path)}: {e.GetType().Name}: {e.Message}");
            }
        }

        private static object Coerce(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum)
                return value is string name ? Enum.Parse(t, name) : Enum.ToObject(t, value);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}

namespace MvvmCross.Binding.Droid.BindingContext
{
    using MvvmCross.Binding.BindingContext;

    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }
        View BindingInflate(int resourceId, ViewGroup viewGroup);
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context _context;

        public MvxAndroidBindingContext(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder)
        {
            _context = context;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => (LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_context)).Inflate(resourceId, viewGroup, attachToRoot, this);
    }
}

namespace MvvmCross.Binding.Droid.Views
{
    internal static class MvxTemplate
    {
        internal static int IdOf(IAttributeSet attrs)
        {
            string template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            return template == null ? 0 : Android.ResTable.IdOf(template);
        }

        internal static IEnumerable<object> Items(IEnumerable source) => source?.Cast<object>() ?? Enumerable.Empty<object>();
    }

    public class MvxAdapter : BaseAdapter
    {
        private IEnumerable _itemsSource;

        public MvxAdapter(Context context) : this(context, null) { }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, null);
        }

        protected MvxAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public IMvxAndroidBindingContext BindingContext { get; }
        public int ItemTemplateId { get; set; }
        public int Count => MvxTemplate.Items(_itemsSource).Count();

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                // Items are read again only when this property is set. Collection-changed events
                // from the source are not followed, unlike MvvmCross's adapter, which refreshes on
                // INotifyCollectionChanged.
                _itemsSource = value;
                NotifyDataSetChanged();
            }
        }

        internal object GetRawItem(int position) => MvxTemplate.Items(_itemsSource).ElementAtOrDefault(position);

        /// <summary>The item template, inflated in a binding context of its own whose data context is the item.</summary>
        public virtual View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is ignored and a new view is inflated on every call, where MvvmCross's
            // adapter reuses the recycled view.
            var context = new MvxAndroidBindingContext(Context, BindingContext.LayoutInflaterHolder);
            var view = context.BindingInflate(ItemTemplateId, parent, false);
            context.DataContext = GetRawItem(position);
            return view;
        }
    }

    public class MvxListView : ViewGroup
    {
        private MvxAdapter _adapter;

        public MvxListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ItemTemplateId = MvxTemplate.IdOf(attrs);
            Adapter = new MvxAdapter(context);
        }

        public int ItemTemplateId { get; set; }
        public ICommand ItemClick { get; set; }

        /// <summary>An adapter without a template gets the list's.</summary>
        public MvxAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                    _adapter.Changed -= Refresh;
                _adapter = value;
                if (value.ItemTemplateId == 0)
                    value.ItemTemplateId = ItemTemplateId;
                value.Changed += Refresh;
                Refresh();
            }
        }

        public IEnumerable ItemsSource
        {
            get => _adapter.ItemsSource;
            set => _adapter.ItemsSource = value;
        }

        private void Refresh()
        {
            // Every item is inflated at once, unlike Android's list view, which creates views only
            // for rows that are visible.
            RemoveAllViews();
            for (int i = 0; i < _adapter.Count; i++)
                AddView(_adapter.GetView(i, null, this));
        }

        internal void ClickItem(int position)
        {
            var item = _adapter.GetRawItem(position);
            if (ItemClick != null && ItemClick.CanExecute(item))
                ItemClick.Execute(item);
        }
    }

    public class MvxLinearLayout : LinearLayout
    {
        private IEnumerable _itemsSource;

        public MvxLinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { ItemTemplateId = MvxTemplate.IdOf(attrs); }

        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                // The children are rebuilt only when ItemsSource is set; later changes to the
                // collection are not followed, unlike MvvmCross's MvxLinearLayout.
                _itemsSource = value;
                RemoveAllViews();
                foreach (var item in MvxTemplate.Items(value))
                {
                    var context = new MvxAndroidBindingContext(Context, null);
                    var view = context.BindingInflate(ItemTemplateId, this, false);
                    context.DataContext = item;
                    AddView(view);
                }
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    using MvvmCross.Binding.BindingContext;
    using MvvmCross.Binding.Droid.Views;
    using AndroidRecyclerView = Android.Support.V7.Widget.RecyclerView;

    public class MvxRecyclerView : AndroidRecyclerView
    {
        private MvxRecyclerAdapter _adapter;

        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { ItemTemplateId = MvxTemplate.IdOf(attrs); }

        public int ItemTemplateId { get; set; }

        /// <summary>An adapter without a template gets the view's.</summary>
        public new MvxRecyclerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                if (value.ItemTemplateId == 0)
                    value.ItemTemplateId = ItemTemplateId;
                SetAdapter(value);
            }
        }
    }

    public class MvxRecyclerAdapter : AndroidRecyclerView.Adapter
    {
        private IEnumerable _itemsSource;

        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext) { BindingContext = bindingContext; }

        public IMvxAndroidBindingContext BindingContext { get; }
        public int ItemTemplateId { get; set; }
        public override int ItemCount => MvxTemplate.Items(_itemsSource).Count();

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                // As with MvxAdapter, collection-changed events from the source are not followed
                // here, unlike MvvmCross's recycler adapter.
                _itemsSource = value;
                NotifyDataSetChanged();
            }
        }

        public object GetItem(int position) => MvxTemplate.Items(_itemsSource).ElementAtOrDefault(position);

        public override AndroidRecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var context = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, context), context);
        }

        public override void OnBindViewHolder(AndroidRecyclerView.ViewHolder holder, int position)
            => ((MvxRecyclerViewHolder)holder).DataContext = GetItem(position);

        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
            => bindingContext.BindingInflate(ItemTemplateId, parent, false);
    }

    public class MvxRecyclerViewHolder : AndroidRecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView) { BindingContext = context; }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }
}
