/*
 * Internal contract with changed and allow-empty flags and a parameterless SelectionModified
 * event.
 */
using System;

namespace Bitsplash.DatePicker
{
    internal interface IDatePickerCollectionPrivate
    {
        bool Changed { get; set; }
        bool AllowEmpty { get; set; }
        event Action SelectionModified;
    }
}
