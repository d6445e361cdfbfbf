using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Gui.RenderRequests;

namespace Torrarex.SharpDXEngine.Gui.D3DRenderingSystem
{
  /// <summary>
  /// Caches entities by string key. SortedDictionary keeps the keys ordered, so enumeration runs in
  /// key order.
  /// </summary>
  public class EntityCache<TBaseEntityType> : IDisposable where TBaseEntityType : class
  {

    #region Variables

    private SortedDictionary<string, TBaseEntityType> _entityCache;

    #endregion

    #region Public functions

    public EntityCache()
    {
      _entityCache = new SortedDictionary<string, TBaseEntityType>();
    }

    /// <summary>
    /// Checks to see whether this instance has a particular value cached
    /// </summary>
    /// <param name="name">The value in the form of a string</param>
    /// <returns>True if it is in the cache, false otherwise</returns>
    public bool Has(string name)
    {
      // An entry stored with a null value counts as absent.
      _entityCache.TryGetValue(name, out TBaseEntityType result);
      return result != null;
    }

    /// <summary>
    /// Retrieves a value from this instance
    /// </summary>
    /// <param name="name">The value in the form of a string</param>
    /// <returns />
    public TBaseEntityType Get(string name)
    {
      // Throws KeyNotFoundException when the name is not cached.
      return this._entityCache[name];
    }

    /// <summary>
    /// Adds a value to this instance
    /// </summary>
    /// <param name="name">The value in the form of a string</param>
    /// <param name="instance" />
    public void Add(string name, TBaseEntityType instance)
    {
      // The first non-null instance for a name wins, and later adds for it are ignored.
      if (this.Has(name))
      {
        return;
      }
      this._entityCache.Add(name, instance);
    }

    /// <summary>
    /// Removes the value from this instance
    /// </summary>
    /// <param name="name" />
    public void Remove(string name)
    {
      // Removing a name that is not cached does nothing.
      this._entityCache.Remove(name);
    }

    /// <summary>
    /// Returns true only when a new default-constructed instance was cached, and the caller must
    /// then configure it. Returns false when the cached entry is returned.
    /// </summary>
    public bool CreateOrGetFromCache<TEntityType>(IRenderRequest request, out TEntityType result) where TEntityType : class, new()
    {
      if (!Has(request.Id))
      {
	result = new TEntityType();
        Add(request.Id, result as TBaseEntityType);
	return true;
      }
      result = Get(request.Id) as TEntityType;
      return false;
    }

    /// <summary>
    /// Call Disposed on All Elements If implement disposable
    /// </summary>
    public void ExecuteElementsDispose()
    {
      // Entries stay in the cache after being disposed, so call Clear afterwards.
      SortedDictionary<string, TBaseEntityType>.Enumerator enumerator = _entityCache.GetEnumerator();
      while (enumerator.MoveNext())
      {
	var current = enumerator.Current.Value as IDisposable;
	if (current != null)
	{
	    current.Dispose();
	}
      }
    }

    /// <summary>
    /// Clears this instance
    /// </summary>
    public void Clear()
    {
      // Values are dropped without being disposed.
      _entityCache.Clear();
    }

    public void Dispose()
    {
      _entityCache.Clear();
      // After Dispose, every other member throws NullReferenceException.
      _entityCache = null;
    }
    #endregion

  }
}
