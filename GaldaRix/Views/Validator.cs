/*
 * Checks that text typed into a bound field parses as the type named by ValidationType, which must
 * be set before validation runs. Boolean, Int32, Double and Int64 are handled. A parse failure
 * returns an invalid ValidationResult with a message, while an unsupported type throws instead.
 * Parsing uses the current culture.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

// This is an input validator for typed text fields

namespace GaldaRix.Views
{
    public class Validator : ValidationRule
    {
        public System.Type ValidationType { get; set; }

        public override ValidationResult Validate(
            Object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            String inputString = System.Convert.ToString(value);

            // Null and empty input both fail here, before the type is examined.
            if (string.IsNullOrEmpty(inputString)) return new ValidationResult(false,
            "Value cannot be coverted to string.");

            bool canConvertValue = false;

            // Matching is on the short type name; a null ValidationType throws
            // NullReferenceException here.
            switch (ValidationType.Name)
            {
                case "Boolean":
                    bool boolValue = false;
                    canConvertValue = Boolean.TryParse(inputString, out boolValue);

                    if (!canConvertValue) return new ValidationResult(false,
                    "Input should be type of boolean");
                    break;
                case "Int32":
                    int intValue = 0;
                    canConvertValue = Int32.TryParse(inputString, out intValue);
                    if (!canConvertValue) return new ValidationResult(false, "Input should be type of Int32");
                    break;
                case "Double":
                    double doubleValue = 0.0;
                    canConvertValue = Double.TryParse(inputString, out doubleValue);
                    if (!canConvertValue)
                    {
                        // Text that is not a plain number is still accepted as a product of two
                        // numbers split at the first '*'. "2.5*4" passes, while "2*3*4" fails
                        // because "3*4" does not parse; the product itself is never computed.
                        int starIndex = inputString.IndexOf("*");
                        if (starIndex == -1)
                        {
                            return new ValidationResult(false, "Phải nhập giá trị là số");
                        }
                        else
                        {
                            var leftFactor = inputString.Substring(0, starIndex);
                            var rightFactor = inputString.Substring(starIndex + 1);
                            if (!Double.TryParse(leftFactor, out doubleValue) || !Double.TryParse(rightFactor, out doubleValue))
                                return new ValidationResult(false, "Phải nhập giá trị là số");
                            return new ValidationResult(true, null);
                        }
                    }
                    break;
                case "Int64":
                    long longValue = 0;
                    canConvertValue = Int64.TryParse(inputString, out longValue);
                    if (!canConvertValue) return new ValidationResult(false, "Input should be type of Int64");
                    break;
                default:
                    // An unsupported type surfaces as an exception to the binding rather than as
                    // an invalid result.
                    throw new InvalidCastException(ValidationType.Name + " is not supported");
            }
            return new ValidationResult(true, null);
        }
    }
}
