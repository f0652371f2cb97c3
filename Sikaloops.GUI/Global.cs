/*
 * Slice shortcuts: the 26 lowercase letters of SliceLetters share order with SliceKeys, so index i
 * gives a slice both its letter and key.
 */
using System.Windows.Input;

namespace Sikaloops.GUI
{
  public static class Global
  {
    public const string SliceLetters =
      "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM";

    public static readonly Key[] SliceKeys
    = new[] {
            Key.Q, Key.W, Key.E, Key.R, Key.T, Key.Y, Key.U, Key.I, Key.O, Key.P, 
            Key.A, Key.S, Key.D, Key.F, Key.G, Key.H, Key.J, Key.K, Key.L, 
            Key.Z, Key.X, Key.C, Key.V, Key.B, Key.N, Key.M
        };
  }
}
