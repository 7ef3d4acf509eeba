/*
 * Ordered registry of lazily created components, each filed under a marker type, used to fetch one
 * component by type or to walk all of them in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract
{
  public class ComponentContainer
  {
    private readonly List<KeyValuePair<Type, Lazy<ICruxComponent>>> _container = new List<KeyValuePair<Type, Lazy<ICruxComponent>>>();

    public void Add<T>(Lazy<ICruxComponent> c)
    {
      _container.Add(new KeyValuePair<Type, Lazy<ICruxComponent>>(typeof(T), c));
    }

    public void Clear()
    {
      _container.Clear();
    }

    /// <summary>
    /// Scans in registration order and returns the first entry whose key is exactly T, forcing its
    /// Lazy to create the component; entries added under a base or other type do not match, and
    /// null comes back when nothing was added under T.
    /// </summary>
    public ICruxComponent GetComponent<T>()
    {
      foreach (KeyValuePair<Type, Lazy<ICruxComponent>> c in _container)
      {
        if (c.Key == typeof(T))
        {
          return c.Value.Value;
        }
      }

      return null;
    }

    /// <summary>
    /// Hands back the Lazy wrappers without creating any component; callers force them as they go.
    /// </summary>
    public Lazy<ICruxComponent>[] Items => _container.Select(x => x.Value).ToArray();
  }
}
