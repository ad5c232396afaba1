using System;

namespace Dalmemex.Common
{
    /// <summary>
    /// Проверки аргументов: ThrowIf.Argument.IsNull(value, "name").
    /// </summary>
    public static class ThrowIf
    {
        public static readonly ArgumentChecks Argument = new ArgumentChecks();

        public sealed class ArgumentChecks
        {
            /// <summary> Бросает ArgumentNullException, если значение равно null. </summary>
            public void IsNull(object value, string paramName)
            {
                if (value == null)
                    throw new ArgumentNullException(paramName);
            }
        }
    }
}
