namespace VelreLor;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The pages move on with Navigation.PushAsync, so the first page sits in a NavigationPage.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState) =>
        new(new NavigationPage(new MainPage()));
}
