// Stand-in for Plugin.Maui.Audio: there is no sound device here, so a player reads the sound into
// memory and keeps its play state; a non-looping player stops playing once the WAV's length has passed.
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Plugin.Maui.Audio;

public interface IAudioPlayer : IDisposable
{
    bool Loop { get; set; }
    bool IsPlaying { get; }
    void Play();
    void Stop();
}

public interface IAudioManager
{
    IAudioPlayer CreatePlayer(Stream audioStream);
}

public class AudioManager : IAudioManager
{
    public static IAudioManager Current { get; } = new AudioManager();

    public IAudioPlayer CreatePlayer(Stream audioStream) => new AudioPlayer(audioStream);
}

sealed class AudioPlayer : IAudioPlayer
{
    readonly Stopwatch clock = new();
    byte[]? sound;

    public AudioPlayer(Stream audioStream)
    {
        using var buffer = new MemoryStream();
        audioStream.CopyTo(buffer);
        sound = buffer.ToArray();
    }

    public bool Loop { get; set; }

    public bool IsPlaying => clock.IsRunning && (Loop || clock.Elapsed < Length);

    // A canonical WAV header keeps its byte rate at offset 28 and the sound after byte 44.
    TimeSpan Length => sound is { Length: > 44 } s && BitConverter.ToInt32(s, 28) is > 0 and var byteRate
        ? TimeSpan.FromSeconds((s.Length - 44) / (double)byteRate)
        : TimeSpan.Zero;

    public void Play()
    {
        ObjectDisposedException.ThrowIf(sound is null, this);
        clock.Restart();
    }

    public void Stop() => clock.Reset();

    public void Dispose()
    {
        Stop();
        sound = null;
    }
}

public static class AudioBuilderExtensions
{
    public static MauiAppBuilder AddAudio(this MauiAppBuilder builder)
    {
        builder.Services.AddSingleton(AudioManager.Current);
        return builder;
    }
}
