/*
 * Abstract single-child container base with a protected parameterless constructor.
 */
namespace Pelredex.Graphics
{
  public abstract class CustomContainer: AbstractContainer
  {
    protected CustomContainer()
    {
    }
  }

}
