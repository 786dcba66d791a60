/// <summary>
/// Provides a menu whose checkbox comes only from its public MenuCheckbox field.
/// </summary>
public class MenuEmpty : MenuBaseMain
{
    public UICheckbox MenuCheckbox;

    public override UICheckbox GetMenuCheckbox()
    {
        return MenuCheckbox;
    }
}
