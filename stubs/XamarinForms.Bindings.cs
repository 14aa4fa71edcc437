// Stand-in for Xamarin.Forms (not served here): bindable objects, bindings, the element tree,
// the main thread, DependencyService and MessagingCenter. It keeps state and runs events,
// bindings and messages for real; it draws nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace Xamarin.Forms
{
	public class BindableProperty
	{
		public string PropertyName { get; }
		public Type ReturnType { get; }
		public object DefaultValue { get; }

		BindableProperty(string name, Type returnType, object defaultValue)
		{
			PropertyName = name;
			ReturnType = returnType;
			DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
		}

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
			=> new BindableProperty(propertyName, returnType, defaultValue);

		public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue)
			=> new BindableProperty(((MemberExpression)getter.Body).Member.Name, typeof(TPropertyType), defaultValue);
	}

	public abstract class BindingBase { }

	public class Binding : BindingBase
	{
		public string Path { get; set; }
		public object Source { get; set; }

		public Binding(string path = ".") { Path = path; }
	}

	public class BindableObject : INotifyPropertyChanged
	{
		readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
		readonly List<BindingExpression> bindings = new List<BindingExpression>();
		object bindingContext;
		bool contextSetHere;

		public event PropertyChangedEventHandler PropertyChanged;

		public object BindingContext
		{
			get { return bindingContext; }
			set { contextSetHere = true; ChangeContext(value); }
		}

		internal void InheritContext(object context)
		{
			if (!contextSetHere)
				ChangeContext(context);
		}

		void ChangeContext(object context)
		{
			bindingContext = context;
			foreach (var b in bindings)
				b.Attach();
			OnBindingContextChanged();
		}

		protected virtual void OnBindingContextChanged() { }

		public object GetValue(BindableProperty property)
			=> values.TryGetValue(property, out var value) ? value : property.DefaultValue;

		/// <summary>
		/// Raises PropertyChanged on every call, even when the value is the same, whereas
		/// Xamarin.Forms raises it only when the value changes.
		/// </summary>
		public void SetValue(BindableProperty property, object value)
		{
			values[property] = value;
			OnPropertyChanged(property.PropertyName);
		}

		protected virtual void OnPropertyChanged(string propertyName = null)
			=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			var expression = new BindingExpression(this, targetProperty, (Binding)binding);
			bindings.Add(expression);
			expression.Attach();
		}

		public void SetBinding(BindableProperty targetProperty, string path) => SetBinding(targetProperty, new Binding(path));

		/// <summary>Binds one target property to the source's path: the value now, and again at each PropertyChanged.</summary>
		sealed class BindingExpression
		{
			readonly BindableObject target;
			readonly BindableProperty property;
			readonly Binding binding;
			INotifyPropertyChanged observed;

			public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
			{
				this.target = target;
				this.property = property;
				this.binding = binding;
			}

			public void Attach()
			{
				var source = binding.Source ?? target.BindingContext;
				if (observed != null)
					observed.PropertyChanged -= SourceChanged;
				observed = source as INotifyPropertyChanged;
				if (observed != null)
					observed.PropertyChanged += SourceChanged;
				if (source != null)
					Apply(source);
			}

			void SourceChanged(object sender, PropertyChangedEventArgs e)
			{
				if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == binding.Path)
					Apply(sender);
			}

			void Apply(object source)
			{
				// Only a single property name or "." is read here. A dotted path such as "A.B"
				// finds no property and sets null, whereas Xamarin.Forms follows each step of the
				// path.
				var value = binding.Path == "." ? source : source.GetType().GetProperty(binding.Path)?.GetValue(source);
				target.SetValue(property, ConvertTo(value, property.ReturnType));
			}

			static object ConvertTo(object value, Type type)
			{
				if (value == null || type.IsInstanceOfType(value))
					return value;
				if (type == typeof(string))
					return Convert.ToString(value, CultureInfo.CurrentCulture);
				if (type == typeof(ImageSource) && value is string file)
					return ImageSource.FromFile(file);
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
		}
	}

	public class Element : BindableObject
	{
		readonly List<Element> logicalChildren = new List<Element>();

		public Element Parent { get; set; }

		/// <summary>The element's children, as the platform walks them.</summary>
		public IReadOnlyList<Element> LogicalChildren => logicalChildren;

		public VisualElement ParentView
		{
			get
			{
				var parent = Parent;
				while (parent != null && !(parent is VisualElement))
					parent = parent.Parent;
				return (VisualElement)parent;
			}
		}

		internal void AddChild(Element child)
		{
			child.Parent = this;
			logicalChildren.Add(child);
			child.InheritContext(BindingContext);
			(this as VisualElement)?.InvalidateLayout();
		}

		internal void RemoveChild(Element child)
		{
			logicalChildren.Remove(child);
			if (child.Parent == this && !logicalChildren.Contains(child))
				child.Parent = null;
		}

		internal void ReplaceChild(Element oldChild, Element newChild)
		{
			if (oldChild != null)
				RemoveChild(oldChild);
			if (newChild != null)
				AddChild(newChild);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			foreach (var child in logicalChildren.ToList())
				child.InheritContext(BindingContext);
		}
	}

	/// <summary>The children of an element: each one added takes the element as parent and inherits its BindingContext.</summary>
	public class ElementCollection<T> : Collection<T> where T : Element
	{
		readonly Element owner;

		internal ElementCollection(Element owner) { this.owner = owner; }

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			owner.AddChild(item);
		}

		protected override void RemoveItem(int index)
		{
			var item = this[index];
			base.RemoveItem(index);
			owner.RemoveChild(item);
		}

		protected override void ClearItems()
		{
			var items = this.ToList();
			base.ClearItems();
			foreach (var item in items)
				owner.RemoveChild(item);
		}
	}

	public static class DependencyService
	{
		static readonly ConcurrentDictionary<Type, Lazy<object>> services = new ConcurrentDictionary<Type, Lazy<object>>();

		public static void Register<T, TImpl>() where T : class where TImpl : class, T, new()
			=> services[typeof(T)] = new Lazy<object>(() => new TImpl());

		public static T Get<T>() where T : class
			=> services.TryGetValue(typeof(T), out var service) ? (T)service.Value : null;
	}

	public static class MessagingCenter
	{
		static readonly List<(object Subscriber, string Message, Type Sender, Action<object> Callback)> subscriptions = new List<(object, string, Type, Action<object>)>();

		/// <summary>
		/// Subscriptions are held with strong references and cannot be removed here, whereas
		/// Xamarin.Forms holds subscribers weakly and offers Unsubscribe.
		/// </summary>
		public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
		{
			lock (subscriptions)
				subscriptions.Add((subscriber, message, typeof(TSender), s => { if (source == null || source == s) callback((TSender)s); }));
		}

		public static void Send<TSender>(TSender sender, string message) where TSender : class
		{
			List<Action<object>> callbacks;
			lock (subscriptions)
				callbacks = subscriptions.Where(s => s.Message == message && s.Sender == typeof(TSender)).Select(s => s.Callback).ToList();
			foreach (var callback in callbacks)
				callback(sender);
		}
	}

	/// <summary>The platform's one main thread: queued actions run one at a time, in order, and awaits inside them resume here.</summary>
	sealed class MainThread : SynchronizationContext
	{
		readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

		public MainThread()
		{
			new Thread(Run) { IsBackground = true, Name = "Main" }.Start();
		}

		void Run()
		{
			SetSynchronizationContext(this);
			foreach (var (callback, state) in queue.GetConsumingEnumerable())
			{
				try
				{
					callback(state);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("[main thread] " + e);
				}
			}
		}

		public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

	}
}
