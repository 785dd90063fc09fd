/*
 * Declares five internal interfaces over ExCSS types: three expose get-only properties,
 * ISelectorTarget takes a selector through a set-only property, and ElementHandler tests attribute
 * dictionaries.
 */
namespace SvgParsing
{
    using System.Collections.Generic;
    using ExCSS;

    internal interface IRuleSetContainer
    {
        List<RuleSet> RuleSets { get; }
    }

    internal interface IDeclarationContainer
    {
        StyleDeclaration Declarations { get; }
    }

    internal interface ElementHandler
    {
        void Begin();
        void Reset();
        void End();
        bool TryMatch(Dictionary<string, string> attributes);
    }

    internal interface ISelectorTarget
    {
        BaseSelector Selector { set; }
    }

    internal interface IMediaQueryHolder
    {
        MediaTypeList Media { get; }
    }
}
