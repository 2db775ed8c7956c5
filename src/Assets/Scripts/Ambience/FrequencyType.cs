// How often AmbienceWeather replays a sound: Often 20-30 s, Sometimes 35-45 s, Rarely 50-70 s apart, Always with no gap, None never.
public enum FrequencyType
{
    None,
    Often,
    Sometimes,
    Rarely,
    Always
}
