public class SettingsBase
{
}
