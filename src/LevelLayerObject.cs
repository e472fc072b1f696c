/// <summary>
/// An object put into play by LoadForPlay: once-only setup on the first load, then a reset on
/// every load.
/// </summary>
public class LevelLayerObject : PooledObject
{
    private bool loadedBefore;

    public bool LoadedForPlay { get; private set; }

    public void LoadForPlay()
    {
        if (!loadedBefore)
        {
            loadedBefore = true;
            OnFirstTimeLoadForPlay();
        }
        LoadedForPlay = true;
        OnLoadForPlay();
    }

    protected virtual void OnFirstTimeLoadForPlay() { }

    protected virtual void OnLoadForPlay() { }

    public virtual void UnloadForPlay()
    {
        LoadedForPlay = false;
    }
}
