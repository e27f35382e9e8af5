using System;

namespace GUI.Win.Controls
{
    public class ExponentialSliderValues
    {
        public double SliderValue { get; }

        public double DisplayValue { get; }

        public ExponentialSliderValues(double sliderValue, double displayValue)
        {
            SliderValue = sliderValue;
            DisplayValue = displayValue;
        }

        // The slider runs from 0 to 1; the middle of the slider shows the middle value, so each
        // half follows its own exponential curve from its lower to its upper bound.
        public static ExponentialSliderValues FromSlider(double sliderValue, double minimum, double middle, double maximum)
        {
            sliderValue = Math.Max(0.0, Math.Min(1.0, sliderValue));
            double low = sliderValue <= 0.5 ? minimum : middle;
            double high = sliderValue <= 0.5 ? middle : maximum;
            double fraction = sliderValue <= 0.5 ? sliderValue * 2.0 : (sliderValue - 0.5) * 2.0;
            return new ExponentialSliderValues(sliderValue, low + (high - low) * (Math.Pow(10.0, fraction) - 1.0) / 9.0);
        }
    }
}
