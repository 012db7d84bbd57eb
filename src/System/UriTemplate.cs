/*
 * Internal enums classifying URI template parts and positions inside a trie node.
 */
using System.Runtime.CompilerServices;

namespace System
{
  internal enum UriTemplatePartType
  {
    Literal,
    Compound,
    Variable,
  }

  internal enum UriTemplateTrieIntraNodeLocation
  {
    BeforeLiteral,
    AfterLiteral,
    AfterCompound,
    AfterVariable,
  }
}
