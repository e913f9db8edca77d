/*
 * Bit flags: StartFromScratch is 1 and StartOver is 2, so both together give 3.
 */
using System;

[Flags]
public enum ResetOptions
{
  None = 0,
  StartFromScratch = 1 << 0,
  StartOver = 1 << 1,
}
