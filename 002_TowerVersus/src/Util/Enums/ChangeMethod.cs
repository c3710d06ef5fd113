/*
 * Enumerates change methods: none, melting or snowing.
 */
namespace TowerVersus
{
  public enum ChangeMethod
  {
    None,
    Melting,
    Snowing
  }
}
