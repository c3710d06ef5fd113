/*
 * Enumerates three options: NoReplace, ReplaceOne and ForwardReplace.
 */
namespace TowerVersus
{
  public enum TowerFenceOptions
  {
    NoReplace,
    ReplaceOne,
    ForwardReplace
  } ;
}
