/// <summary>
/// Three distribution choices: ManyPieces, FewPieces or ByCount; zero means ManyPieces.
/// </summary>
public enum DistributionType
{
  ManyPieces,
  FewPieces,
  ByCount,
}
