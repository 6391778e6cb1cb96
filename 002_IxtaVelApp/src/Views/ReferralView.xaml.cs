/*
 * Code-behind that has the view's ReferralViewModel load its data each time the view becomes
 * visible.
 */
using IxtaVel.App.ViewModels;
using System.Windows;

namespace IxtaVel.App.Views;

public partial class ReferralView
{
    public ReferralView() => InitializeComponent();

    private async void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Hiding raises this event too, so loading runs only when the view is now visible and
        // bound to a ReferralViewModel.
        if (IsVisible && DataContext is ReferralViewModel vm)
            await vm.LoadAsync();
    }
}
