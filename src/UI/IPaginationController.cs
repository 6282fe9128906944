/*
 * Exposes the current page, the page count, and an event raised when the page changes.
 */
using System;

namespace UI
{
    public interface IPaginationController
    {
        int CurrentPage { get; }

        int TotalPages { get; }

        event Action OnPageChanged;
    }
}
