/*
 * Declares an empty internal class whose only member is a parameterless constructor that does
 * nothing.
 */
using System.ComponentModel;
using DalriLin;

namespace DalriLin
{
    [DesignerCategory("")]
    class BlockGalveRelBaseBatch
    {
        public BlockGalveRelBaseBatch()
        {
        }
    }
}
