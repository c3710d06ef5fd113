namespace TowerVersus
{
  //Zones of MainGameComponent.AnimationCollection, numbered as LoadContentThread allocates them
  public enum Zones { TowerDead = 4 };
}
