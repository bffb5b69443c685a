/*
 * Calculation result contract and its status codes.
 */
using System;

namespace GallaDex.Interfaces
{
    public interface ICalcResult
    {
        RezultStatus Rezult { get; }
        int UpdatedCount { get; }
        Exception Ex { get; }
    }

    public enum RezultStatus
    {
        /// <summary>
        /// Starts at 1, so a default zero is neither status.
        /// </summary>
        OK = 1,
        Error = 2
    }
}
