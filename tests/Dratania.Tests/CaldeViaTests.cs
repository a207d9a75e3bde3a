// The CaldeVia controls library: the pull rule of SensoryListBox (threshold and edge) as MainPage joins
// it, the toast states, and the README's "CaldeVia example" (PromptButton, ClickTextBlock, IconButton,
// LazyListBox with an ILazyDataItem and its state rules), played through the phone host in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using CaldeVia;
using Microsoft.Phone;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Server;
using Xunit;

namespace Dratania.Tests
{
    /// <summary>The example's data item: each move is checked by the library's rules; a load finishes on the
    /// dispatcher (as a download's reply would) unless the item is paused.</summary>
    public class Photo : ILazyDataItem
    {
        public Photo(string name) { Name = name; }
        public string Name { get; private set; }
        public LazyDataLoadState CurrentState { get; private set; }
        public bool IsPaused { get; private set; }
        public event EventHandler<LazyDataItemStateChangedEventArgs> CurrentStateChanged;
        public event EventHandler<LazyDataItemPausedStateChangedEventArgs> PauseStateChanged;

        public void GoToState(LazyDataLoadState state)
        {
            LazyDataItemStateManagerHelper.CheckTransition(CurrentState, state);
            var old = CurrentState;
            CurrentState = state;
            CurrentStateChanged?.Invoke(this, new LazyDataItemStateChangedEventArgs(old, state));
            if (state == LazyDataLoadState.Loading || state == LazyDataLoadState.Reloading) FinishLoad();
        }

        public void Pause() { IsPaused = true; PauseStateChanged?.Invoke(this, new LazyDataItemPausedStateChangedEventArgs(true)); }

        public void Unpause() { IsPaused = false; PauseStateChanged?.Invoke(this, new LazyDataItemPausedStateChangedEventArgs(false)); FinishLoad(); }

        void FinishLoad() => Deployment.Current.Dispatcher.BeginInvoke(() =>
        {
            if (!IsPaused && (CurrentState == LazyDataLoadState.Loading || CurrentState == LazyDataLoadState.Reloading))
                GoToState(LazyDataLoadState.Loaded);
        });
    }

    [Collection("App")]
    public class CaldeViaTests : HostTest
    {
        public override void Dispose()
        {
            foreach (var p in Popup.OpenPopups) p.IsOpen = false;
            base.Dispose();
        }

        /// <summary>The XAML block of the README's "CaldeVia example" section.</summary>
        static string ExampleXaml()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "dratania.sln"))) dir = dir.Parent;
            string readme = File.ReadAllText(Path.Combine(dir.FullName, "README.md"));
            string section = readme.Substring(readme.IndexOf("## CaldeVia example"));
            int from = section.IndexOf("```xml") + "```xml".Length;
            return section.Substring(from, section.IndexOf("```", from) - from);
        }

        /// <summary>The README example's code, as it stands there.</summary>
        FrameworkElement OpenExample()
        {
            string xaml = ExampleXaml();
            var root = (FrameworkElement)XamlReader.Load(xaml);
            ((ClickTextBlock)root.FindName("link")).Click += (s, e) => MessageBox.Show("@bob");
            ((IconButton)root.FindName("like")).Click += (s, e) => MessageBox.Show("赞");
            ((LazyListBox)root.FindName("photos")).ItemsSource = Enumerable.Range(1, 6).Select(i => new Photo("photo " + i)).ToList();
            new Popup { Child = root, IsOpen = true };
            _phone.RunUntilIdle();
            return root;
        }

        static IEnumerable<DependencyObject> Tree(DependencyObject root)
        {
            yield return root;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
                foreach (var d in Tree(VisualTreeHelper.GetChild(root, i))) yield return d;
        }

        static string States(List<Photo> photos) => string.Join(" ", photos.Select(p => p.CurrentState + (p.IsPaused ? "(paused)" : "")));

        // ---- SensoryListBox: the drag past an edge runs ToTop/ToBottom only beyond 160 px and only while compressed there

        [Fact]
        public void PullLoadsOnlyPastTheThresholdWhileCompressedAtThatEdge()
        {
            _phone.Do("type tbName alice");
            _phone.Do("type tbPassWord alice123");
            _phone.Do("tap 登录");
            var list = (SensoryListBox)_phone.Page.FindName("TimeLineList");
            var compression = Tree(list).OfType<ScrollViewer>().First();
            string Newest() { var s = _phone.Do("show"); return s.Substring(s.IndexOf("TimeLineList list")).Split('\n')[1]; }
            string before = Newest();
            Assert.Contains("Alice", before);

            using (var http = new HttpClient())
            {
                JToken Post(string p, string f) => JToken.Parse(http.PostAsync(_server.BaseUrl + p,
                    new StringContent(f, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result);
                string token = (string)Post("/oauth2/access_token", "grant_type=password&username=bob&password=bob123")["access_token"];
                Post("/2/statuses/update.json", "access_token=" + token + "&status=" + Uri.EscapeDataString("拉过头才有"));
            }

            void Drag(string state, double dy)
            {
                if (state != null) VisualStateManager.GoToState(compression, state, false);
                PhoneInput.Manipulate(list, dy);
                if (state != null) VisualStateManager.GoToState(compression, "NoVerticalCompression", false);
                _phone.RunUntilIdle();
            }
            Drag("CompressionTop", 150);          // compressed at the top, but short of 160
            Drag(null, 200);                      // long enough, but not compressed: a plain scroll
            Drag("CompressionBottom", 200);       // past the bottom edge: older, not newer
            Assert.Equal(before, Newest());

            _phone.Do("pull TimeLineList top");
            Assert.Contains("拉过头才有", Newest());

            list.TopText = null;                  // no prompt text: its block is hidden
            Assert.Equal(Visibility.Collapsed, Tree(list).OfType<TextBlock>().First(t => t.Name == "refreshTop").Visibility);
        }

        // ---- values bound in markup act as set from code: InfoBoard shows with its text, the verified badge follows its type

        [Fact]
        public void BoundInfoTextShowsTheBoardAndBoundVerifiedTypeTheBadge()
        {
            var root = (FrameworkElement)XamlReader.Load(@"<StackPanel xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:c=""clr-namespace:CaldeVia;assembly=CaldeVia"">
                <c:InfoBoard x:Name=""board"" InfoText=""{Binding Info}""/>
                <c:StatusDetailListBox x:Name=""detail"" VerifiedType=""{Binding Verified}""/>
            </StackPanel>");
            root.DataContext = new { Info = "3条新微博", Verified = 220 };
            Assert.Equal(Visibility.Visible, ((InfoBoard)root.FindName("board")).Visibility);
            var detail = (StatusDetailListBox)root.FindName("detail");
            Assert.Equal((Visibility.Visible, "☆"), (detail.VipVisibility, detail.VerifiedText));
            root.DataContext = new { Info = "", Verified = -1 };
            Assert.Equal(Visibility.Collapsed, ((InfoBoard)root.FindName("board")).Visibility);
            Assert.Equal(Visibility.Collapsed, detail.VipVisibility);
        }

        // ---- ToastPrompt: isShowed goes through Normal to Display (shown), reads false again; Normal hides it

        [Fact]
        public void ToastShowsThroughItsStatesEachTimeAndHidesInNormal()
        {
            var toast = new ToastPrompt { MessageContent = "清理完毕!" };
            new Popup { Child = toast, IsOpen = true };
            var states = new List<string>();
            var group = (VisualStateGroup)VisualStateManager.GetVisualStateGroups((FrameworkElement)VisualTreeHelper.GetChild(toast, 0))[0];
            group.CurrentStateChanging += (s, e) => states.Add(e.NewState.Name);
            Assert.DoesNotContain("清理完毕!", _phone.Do("show"));

            toast.isShowed = true;
            Assert.Contains("清理完毕!", _phone.Do("show"));
            Assert.False(toast.isShowed);
            toast.isShowed = true;                // shown again: back to Normal first, then Display
            Assert.Equal(new[] { "Display", "Normal", "Display" }, states);

            toast.isShowed = false;
            Assert.Equal("Normal", states.Last());
            Assert.DoesNotContain("清理完毕!", _phone.Do("show"));
        }

        // ---- the README example: prompt while pressed, clicks, lazy rows loading as they scroll into view

        [Fact]
        public void ExampleFromTheReadmeRuns()
        {
            var root = OpenExample();
            var photos = ((LazyListBox)root.FindName("photos")).ItemsSource.Cast<Photo>().ToList();
            string screen = _phone.Do("show");
            Assert.Contains("photo 1 | loaded", screen);
            Assert.Contains("photo 3 | loaded", screen);
            Assert.Contains("[3] photo 4\n", screen.Replace("\r", ""));
            Assert.Equal("Loaded Loaded Loaded Minimum Minimum Minimum", States(photos));

            _phone.Do("scroll photos 300");
            screen = _phone.Do("show");
            Assert.Contains("photo 1 | cached", screen);
            Assert.Contains("photo 6 | loaded", screen);
            Assert.Equal("Cached Cached Cached Loaded Loaded Loaded", States(photos));
            _phone.Do("scroll photos 0");
            Assert.Equal("Loaded Loaded Loaded Cached Cached Cached", States(photos));

            // scrolled away while still loading: the load waits, paused, until the row shows again
            var viewer = Tree(root.FindName("photos") as DependencyObject).OfType<ScrollViewer>().First();
            viewer.ScrollToVerticalOffset(100);   // photo 4 comes into view and starts reloading ...
            viewer.ScrollToVerticalOffset(0);     // ... and leaves before its reply
            _phone.RunUntilIdle();
            Assert.Equal("Reloading(paused)", States(photos.GetRange(3, 1)));
            _phone.Do("scroll photos 100");
            Assert.Equal("Loaded", States(photos.GetRange(3, 1)));

            var icon = Tree(root.FindName("send") as DependencyObject).OfType<Image>().First();
            bool promptWhilePressed = false;
            icon.ManipulationDelta += (s, e) => promptWhilePressed = Popup.OpenPopups.Count == 2;   // the example's and the prompt
            PhoneInput.Manipulate(icon, 0);
            Assert.True(promptWhilePressed);
            Assert.Single(Popup.OpenPopups);

            Assert.Contains("message: @bob", _phone.Do("tap link"));
            Assert.Contains("message: 赞", _phone.Do("tap like"));
        }

        // ---- LazyDataItemStateManagerHelper: the moves an item may not make

        [Fact]
        public void LazyItemsRefuseTransitionsOutsideTheRules()
        {
            var photo = new Photo("p");
            var e = Assert.Throws<InvalidStateTransitionException>(() => photo.GoToState(LazyDataLoadState.Loading));
            Assert.Equal((LazyDataLoadState.Unloaded, LazyDataLoadState.Loading), (e.CurrentState, e.RequestedState));
            photo.GoToState(LazyDataLoadState.Minimum);
            Assert.Throws<InvalidStateTransitionException>(() => photo.GoToState(LazyDataLoadState.Cached));
            photo.GoToState(LazyDataLoadState.Loading);
            photo.GoToState(LazyDataLoadState.Cached);                 // a load may end straight in the cache
            Assert.Throws<InvalidStateTransitionException>(() => photo.GoToState(LazyDataLoadState.Loaded));
            photo.GoToState(LazyDataLoadState.Unloaded);               // always allowed
        }
    }
}
