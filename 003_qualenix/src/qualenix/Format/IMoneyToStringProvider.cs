/*
 * Format provider contract that additionally turns a Money value into text.
 */
using System;

namespace qualenix.Format
{
    public interface IMoneyToStringProvider : IFormatProvider
    {
        string MoneyToString(Money m);
    }
}
