/*
 * Enumerates prop kinds: none, rock or crate.
 */
namespace TowerVersus
{
  public enum PropType { None, Rock, Crate };
}
