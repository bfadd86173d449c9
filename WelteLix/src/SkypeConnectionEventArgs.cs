/*
 * Carries the outcome of a Skype connection attempt: a success flag and, on success only, the
 * attached Skype object, which is null otherwise.
 */
using System;
using SKYPE4COMLib;

namespace WelteLix
{
  public class SkypeConnectionEventArgs: EventArgs
  {
    private Skype _skype;
    private bool _connected;

    public SkypeConnectionEventArgs (bool connected, Skype skype)
    {
      _skype = skype;
      _connected = connected;
    }

    public Skype Skype
    {
      get { return _skype; }
    }

    public bool Connected
    {
      get { return _connected; }
    }
  }
}
