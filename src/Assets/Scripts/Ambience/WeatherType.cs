using System;

// Weathers an ambience sound plays in; the bits are those AmbienceWeather.IsMatchTheWeather adds up.
[Flags]
public enum WeatherType
{
    Night = 2,
    Rain = 4,
    Day = 8,
    Everything = ~0
}
