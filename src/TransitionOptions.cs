/*
 * Flags: InInstant is 1, OutInstant is 2, BothInstant is their union 3, and Sequential is 4.
 */
using System;

[Flags]
public enum TransitionOptions
{
  None = 0,
  InInstant = 1 << 0,
  OutInstant = 1 << 1,
  BothInstant = InInstant | OutInstant,
  Sequential = 1 << 2,
}
