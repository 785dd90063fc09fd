namespace DranoZo.DependencyServices
{
    /// <summary>
    /// Platform audio playback, implemented natively on each device.
    /// </summary>
    public interface IAudioPlayerService
    {
        //Method to play an audio file.
        void Play(string pathToAudioFile);
        
    }
}
