// Stand-in for Xamarin.Forms (not served here): the application, pages, navigation and alerts.
// A page that comes into view gets OnAppearing and the screen's size; the one leaving gets
// OnDisappearing. Alerts and action sheets go to the platform through Page.DialogRequested.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class Application : Element
	{
		internal readonly List<Page> ModalStack = new List<Page>();
		Page mainPage;

		public static Application Current { get; set; }

		public ResourceDictionary Resources { get; set; }

		public event EventHandler<ModalPoppedEventArgs> ModalPopped;

		public Application() { Current = this; }

		public Page MainPage
		{
			get { return mainPage; }
			set
			{
				var old = Visible;
				ModalStack.Clear();
				mainPage = value;
				value.Parent = this;
				old?.SendDisappearing();
				Show(value);
			}
		}

		Page Visible => ModalStack.LastOrDefault() ?? mainPage;

		static void Show(Page page)
		{
			page.Layout(new Rectangle(0, 0, Forms.ScreenWidth, Forms.ScreenHeight));
			page.SendAppearing();
		}

		internal Task PushModal(Page page)
		{
			var old = Visible;
			ModalStack.Add(page);
			page.Parent = this;
			old?.SendDisappearing();
			Show(page);
			return Task.CompletedTask;
		}

		internal Task<Page> PopModal()
		{
			var page = ModalStack.Last();
			ModalStack.Remove(page);
			page.SendDisappearing();
			ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
			Visible?.SendAppearing();
			return Task.FromResult(page);
		}

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		/// <summary>The platform's start, sleep and resume of the application.</summary>
		public void SendStart() => OnStart();
		public void SendSleep() => OnSleep();
		public void SendResume() => OnResume();
	}

	public class ModalPoppedEventArgs : EventArgs
	{
		public Page Modal { get; }

		public ModalPoppedEventArgs(Page modal) { Modal = modal; }
	}

	public interface INavigation
	{
		IReadOnlyList<Page> NavigationStack { get; }
		IReadOnlyList<Page> ModalStack { get; }
		Task PushAsync(Page page);
		Task<Page> PopAsync();
		Task PushModalAsync(Page page);
		Task<Page> PopModalAsync();
	}

	/// <summary>An alert (Buttons null) or an action sheet, handed to the platform; SetResult gives its answer.</summary>
	public class DialogArguments : EventArgs
	{
		readonly TaskCompletionSource<string> result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

		public string Title { get; }
		public string Message { get; }
		public string Cancel { get; }
		public string Destruction { get; }
		public string[] Buttons { get; }
		public Task<string> Result => result.Task;

		public DialogArguments(string title, string message, string cancel, string destruction, string[] buttons)
		{
			Title = title;
			Message = message;
			Cancel = cancel;
			Destruction = destruction;
			Buttons = buttons;
		}

		public void SetResult(string answer) => result.TrySetResult(answer);
	}

	public class Page : VisualElement
	{
		public static event EventHandler<DialogArguments> DialogRequested;

		public string Title { get; set; }
		public Thickness Padding { get; set; }
		public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();
		public INavigation Navigation { get; }

		public Page() { Navigation = new NavigationProxy(this); }

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }

		internal virtual void SendAppearing() => OnAppearing();
		internal virtual void SendDisappearing() => OnDisappearing();

		public Task DisplayAlert(string title, string message, string cancel)
			=> Dialog(new DialogArguments(title, message, cancel, null, null));

		public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
			=> Dialog(new DialogArguments(title, null, cancel, destruction, buttons));

		/// <summary>
		/// With no DialogRequested handler the returned task never completes, whereas Xamarin.Forms
		/// shows the dialog itself.
		/// </summary>
		Task<string> Dialog(DialogArguments request)
		{
			DialogRequested?.Invoke(this, request);
			return request.Result;
		}

		sealed class NavigationProxy : INavigation
		{
			readonly Page page;

			public NavigationProxy(Page page) { this.page = page; }

			NavigationPage Owner => page as NavigationPage ?? page.Parent as NavigationPage;

			public IReadOnlyList<Page> NavigationStack => Owner?.Stack ?? new List<Page>();
			public IReadOnlyList<Page> ModalStack => Application.Current.ModalStack;
			public Task PushAsync(Page newPage) => Owner.Push(newPage);
			public Task<Page> PopAsync() => Owner.Pop();
			public Task PushModalAsync(Page modal) => Application.Current.PushModal(modal);
			public Task<Page> PopModalAsync() => Application.Current.PopModal();
		}
	}

	public class ContentPage : Page
	{
		View content;

		public View Content { get { return content; } set { var old = content; content = value; ReplaceChild(old, value); } }

		internal override void LayoutChildren() => content?.Layout(new Rectangle(0, 0, Width, Height));
	}

	public class NavigationPage : Page
	{
		static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

		internal readonly List<Page> Stack = new List<Page>();

		public Color BarBackgroundColor { get; set; } = Color.Default;
		public Color BarTextColor { get; set; } = Color.Default;
		public Page CurrentPage => Stack.LastOrDefault();

		public NavigationPage(Page root)
		{
			Stack.Add(root);
			AddChild(root);
		}

		public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

		internal override void SendAppearing() => CurrentPage.SendAppearing();
		internal override void SendDisappearing() => CurrentPage.SendDisappearing();
		internal override void LayoutChildren() => CurrentPage.Layout(new Rectangle(0, 0, Width, Height));

		internal Task Push(Page page)
		{
			var old = CurrentPage;
			Stack.Add(page);
			AddChild(page);
			old.SendDisappearing();
			page.SendAppearing();
			return Task.CompletedTask;
		}

		internal Task<Page> Pop()
		{
			var page = CurrentPage;
			Stack.Remove(page);
			RemoveChild(page);
			page.SendDisappearing();
			InvalidateLayout();
			CurrentPage.SendAppearing();
			return Task.FromResult(page);
		}
	}
}
