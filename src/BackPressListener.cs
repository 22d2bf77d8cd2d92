/// <summary>
/// A screen that handles the back key: true when it handled the press.
/// </summary>
public interface BackPressListener
{
    bool onBackPress();
}
