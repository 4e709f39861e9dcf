/*
 * Starts the app with a new MainPage as its root visual.
 */
using System.Windows;

namespace FaceDetectionTest;

public class App : Application
{
    public App() => RootVisual = new MainPage();
}
