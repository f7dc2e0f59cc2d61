/*
 * Chooses the date picker's culture: standard English, the current one, or a custom one.
 */
namespace Bitsplash.DatePicker
{
    public enum DatePickerCulture
    {
        StandardEnglish,
        Current,
        Custom
    }
}
