/*
 * Five combinator kinds, numbered implicitly from zero in declaration order.
 */
namespace ExCSS {
    public enum Combinator {
        Child,
        Descendent,
        AdjacentSibling,
        Sibling,
        Namespace
    }
}
