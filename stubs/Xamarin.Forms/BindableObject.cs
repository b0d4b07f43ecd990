// Stand-in for Xamarin.Forms (4.x), written from the app's calls; not the original library.
// Bindable properties, one-way bindings by reflection, BindingContext inheritance.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(string propertyName) { PropertyName = propertyName; }
        public virtual string PropertyName { get; }
    }

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        internal CoerceValueDelegate Coerce;
        internal BindingPropertyChangedDelegate Changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, CoerceValueDelegate coerceValue = null)
        {
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType,
                DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
                Changed = propertyChanged, Coerce = coerceValue
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
            => Create(propertyName, returnType, declaringType, defaultValue);

        // value converted to this property's type, or false when it can't be
        internal bool TryConvert(ref object value)
        {
            if (value == null) return !ReturnType.IsValueType || Nullable.GetUnderlyingType(ReturnType) != null;
            if (ReturnType.IsInstanceOfType(value)) return true;
            if (ReturnType == typeof(string)) { value = value.ToString(); return true; }
            var target = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
            var v = value;
            var op = target.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(v));
            if (op != null) { value = op.Invoke(null, new[] { value }); return true; }
            try
            {
                value = target.IsEnum ? Enum.Parse(target, value.ToString()) : System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        object _context;
        internal bool ContextSet;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => _context;
            set { ContextSet = true; SetContext(value); }
        }

        internal void SetInheritedBindingContext(object value)
        {
            if (!ContextSet) SetContext(value);
        }

        void SetContext(object value)
        {
            if (ReferenceEquals(value, _context)) return;
            OnPropertyChanging(nameof(BindingContext));
            _context = value;
            foreach (var b in _bindings.Values.ToList()) b.Apply();
            OnPropertyChanged(nameof(BindingContext));
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        public object GetValue(BindableProperty property)
        {
            return _values.TryGetValue(property, out var v) ? v : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (_bindings.TryGetValue(property, out var b)) { b.Detach(); _bindings.Remove(property); }
            if (!property.TryConvert(ref value))
                throw new ArgumentException($"Value was an invalid value for {property.PropertyName}", nameof(value));
            SetValueCore(property, value);
        }

        internal void SetValueCore(BindableProperty property, object value)
        {
            if (property.Coerce != null) value = property.Coerce(this, value);
            var old = GetValue(property);
            if (Equals(old, value)) return;
            OnPropertyChanging(property.PropertyName);
            _values[property] = value;
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, value);
        }

        /// <summary>
        /// Bindings made here only flow from the BindingContext to this object, and nothing writes
        /// target changes back. Xamarin.Forms also updates the source for properties whose default
        /// mode is TwoWay.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, string path)
        {
            if (_bindings.TryGetValue(targetProperty, out var old)) old.Detach();
            var e = new BindingExpression(this, targetProperty, path);
            _bindings[targetProperty] = e;
            e.Apply();
        }

        // one-way: reads Path from the BindingContext, follows INotifyPropertyChanged sources
        sealed class BindingExpression
        {
            readonly BindableObject _target;
            readonly BindableProperty _property;
            readonly string _path;
            readonly List<(INotifyPropertyChanged src, PropertyChangedEventHandler h)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();

            public BindingExpression(BindableObject target, BindableProperty property, string path) { _target = target; _property = property; _path = path; }

            public void Detach()
            {
                foreach (var (src, h) in _subs) src.PropertyChanged -= h;
                _subs.Clear();
            }

            public void Apply()
            {
                Detach();
                var source = _target.BindingContext;
                if (source == null) return;
                object current = source;
                bool found = true;
                foreach (var part in (_path ?? "").Split('.').Select(p => p.Trim()).Where(p => p.Length > 0))
                {
                    if (current == null) { found = false; break; }
                    if (current is INotifyPropertyChanged npc)
                    {
                        var name = part;
                        PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Apply(); };
                        npc.PropertyChanged += h;
                        _subs.Add((npc, h));
                    }
                    var pi = current.GetType().GetProperties().FirstOrDefault(p => p.Name == part && p.GetIndexParameters().Length == 0);
                    if (pi == null) { found = false; break; }
                    current = pi.GetValue(current);
                }
                object value = found ? current : _property.DefaultValue;
                if (value == null && _property.ReturnType.IsValueType) value = _property.DefaultValue;
                if (_property.TryConvert(ref value)) _target.SetValueCore(_property, value);
            }
        }
    }
}
