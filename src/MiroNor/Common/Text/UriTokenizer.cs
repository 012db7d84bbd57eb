/*
 * Splits a URI template into a doubly linked list of nodes for data, separator markers and {name}
 * parameters, and lets each node report which URI part it can be. Tokenize scans the characters
 * once, keeping a running UriParts set of how far into scheme, hostname, port, path, query and
 * fragment the scan has reached. UpdateForNextChar advances that set to the next data part, while
 * separators are recorded only when the switch meets them. PossibleParts and Hints are computed on
 * demand by walking neighbouring nodes, so they reflect the whole list. Callers receive the head
 * through the read-only INode view.
 */
using System;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Text
{
    public static class UriTokenizer
    {
        public static INode Tokenize(string uri)
        {
            var isMarker = false;
            var detectedParts = UriParts.None;

            var head = new Node(null);
            var current = head;

            // Reuses the current node while it is still Undefined, meaning nothing was written to
            // it, so back-to-back separators or a separator right after a parameter leave no empty
            // nodes between them; otherwise it appends a new node.
            Func<Node, Node> setNext = curr => curr.Type == NodeType.Undefined ? curr : new Node(curr);
            foreach (var ch in uri)
            {
                // Runs before the character is classified, so a data part is recorded as soon as
                // the first character after its separator arrives, even inside a parameter.
                detectedParts = UpdateForNextChar(detectedParts, ch);
                // Inside braces every character, including a nested '{', goes into the Parameter
                // node's value until the next '}' closes it; the braces themselves are not stored.
                if (isMarker)
                {
                    if (ch == '}')
                    {
                        current = setNext(current);
                        isMarker = false;
                        continue;
                    }
                    else
                    {
                        current.Value += ch;
                        continue;
                    }
                }
                if (ch == '{')
                {
                    // Setting Parameter before any character is appended keeps the Value setter
                    // from turning the node into Data.
                    current = setNext(current).Set(NodeType.Parameter);
                    isMarker = true;
                    continue;
                }

                switch (ch)
                {
                    case ':':
                        // The first unbraced ':' becomes the scheme marker and the next one the
                        // hostname-port marker, if that is not yet detected; any other ':' falls
                        // through and is stored as data.
                        if (!detectedParts.HasFlag(UriParts.SchemeHostnameSeperatorStart))
                        {
                            current = setNext(current).Set(NodeType.Marker, UriParts.SchemeHostnameSeperatorStart, ":");
                            detectedParts = UriParts.SchemeHostnameSeperatorStart.WithLowerParts();
                            current = new Node(current);
                            continue;
                        }
                        if (!detectedParts.HasFlag(UriParts.HostnamePortSeperator))
                        {
                            current = setNext(current).Set(NodeType.Marker, UriParts.HostnamePortSeperator, ":");
                            detectedParts = UriParts.HostnamePortSeperator.WithLowerParts();
                            current = setNext(current);
                            continue;
                        }
                        break;
                    case '/':
                        // The "//" is built from two characters. The first '/' is appended as
                        // plain data; when the next '/' finds the node holding exactly "/", that
                        // node becomes a Marker flagged SchemeHostnameSeperator. After that, the
                        // first '/' is the port-path marker and later ones are Path markers while
                        // Path is the highest detected part.
                        if (!detectedParts.HasFlag(UriParts.SchemeHostnameSeperator))
                        {
                            if (current.Value != null && current.Value.Equals("/"))
                            {
                                current.Value += ch;
                                current.DetectedParts |= UriParts.SchemeHostnameSeperator;
                                current.Type = NodeType.Marker;
                                detectedParts = UriParts.SchemeHostnameSeperator.WithLowerParts();
                                current = setNext(current);
                                continue;
                            }
                        }
                        else
                        {
                            if (!detectedParts.HasFlag(UriParts.PortPathSeperator))
                            {
                                current = setNext(current).Set(NodeType.Marker, UriParts.PortPathSeperator, "/");
                                detectedParts = UriParts.PortPathSeperator.WithLowerParts();
                                current = setNext(current);
                                continue;
                            }
                            if (detectedParts.Highest() == UriParts.Path)
                            {
                                current = setNext(current).Set(NodeType.Marker,UriParts.Path, "/");
                                current = setNext(current);
                                continue;
                            }
                        }
                        break;

                    case '?':
                        // '?' and '#' become markers only once each; a repeat is stored as data.
                        if (!detectedParts.HasFlag(UriParts.PathQueryArgsSeperator))
                        {
                            current = setNext(current).Set(NodeType.Marker, UriParts.PathQueryArgsSeperator, "?");
                            detectedParts = UriParts.PathQueryArgsSeperator.WithLowerParts();
                            current = setNext(current);
                            continue;
                        }
                        break;
                    case '#':
                        if (!detectedParts.HasFlag(UriParts.QueryArgsFragmentSeperator))
                        {
                            current = setNext(current).Set(NodeType.Marker, UriParts.QueryArgsFragmentSeperator, "#");
                            detectedParts = UriParts.QueryArgsFragmentSeperator.WithLowerParts();
                            current = setNext(current);
                            continue;
                        }
                        break;
                    case '&':
                    // '&' and '=' split the query into separate nodes only while QueryArgs is the
                    // highest detected part; anywhere else they are data.
                    case '=':
                        if (detectedParts.Highest() == UriParts.QueryArgs)
                        {
                            current = setNext(current).Set(NodeType.Marker, UriParts.QueryArgs, ch.ToString());
                            current = setNext(current);
                            continue;
                        }
                        break;
                }
                // Until an unbraced ':' is seen, every data character is flagged Scheme, so "/a/b"
                // ends up as one Scheme node.
                current.Value += ch;
                if (!detectedParts.HasFlag(UriParts.Scheme))
                {
                    current.DetectedParts |= UriParts.Scheme;
                }
                else
                {
                    if (!detectedParts.HasFlag(UriParts.SchemeHostnameSeperatorStart))
                    {
                        current.DetectedParts |= UriParts.Scheme;
                    }
                    else
                    {
                        // Data between ':' and "//" gets no flag. After "//" a node takes the data
                        // part before the next missing separator, so text after the hostname-port
                        // marker is Port and text after the port-path marker is Path.
                        if (detectedParts.HasFlag(UriParts.SchemeHostnameSeperator))
                        {
                            if (!detectedParts.HasFlag(UriParts.Hostname))
                            {
                                current.DetectedParts |= UriParts.Hostname;
                            }
                            else if (!detectedParts.HasFlag(UriParts.HostnamePortSeperator))
                            {
                                current.DetectedParts |= UriParts.Hostname;
                            }
                            else if (!detectedParts.HasFlag(UriParts.Port))
                            {
                                current.DetectedParts |= UriParts.Port;
                            }
                            else if (!detectedParts.HasFlag(UriParts.PortPathSeperator))
                            {
                                current.DetectedParts |= UriParts.Port;
                            }
                            else if (!detectedParts.HasFlag(UriParts.Path))
                            {
                                current.DetectedParts |= UriParts.Path;
                            }
                            else if (!detectedParts.HasFlag(UriParts.PathQueryArgsSeperator))
                            {
                                current.DetectedParts |= UriParts.Path;
                            }
                            else if (!detectedParts.HasFlag(UriParts.QueryArgs))
                            {
                                current.DetectedParts |= UriParts.QueryArgs;
                            }
                            else if (!detectedParts.HasFlag(UriParts.QueryArgsFragmentSeperator))
                            {
                                current.DetectedParts |= UriParts.QueryArgs;
                            }
                            else if (!detectedParts.HasFlag(UriParts.Fragment))
                            {
                                current.DetectedParts |= UriParts.Fragment;
                            }
                        }
                    }
                }
            }
            // A trailing separator or parameter leaves the empty node that setNext created after
            // it; that node is unlinked. An empty uri returns the Undefined head with a null
            // value.
            if (current.DetectedParts == UriParts.None && current.Value == null && current.Previous != null)
            {
                current.Previous.Next = null;
            }

            return head;
        }

        /// <summary>
        /// Walks the parts in URI order to the first one not yet detected. For a data part it
        /// returns that part's WithLowerParts(); for a separator it returns the set unchanged,
        /// because only Tokenize's switch records separators. ch is not read.
        /// </summary>
        private static UriParts UpdateForNextChar(UriParts detectedParts, char ch)
        {
            if (!detectedParts.HasFlag(UriParts.Scheme)) return UriParts.Scheme.WithLowerParts();
            else if (!detectedParts.HasFlag(UriParts.SchemeHostnameSeperatorStart)) return detectedParts;
            else if (!detectedParts.HasFlag(UriParts.SchemeHostnameSeperator)) return detectedParts;
            else if (!detectedParts.HasFlag(UriParts.Hostname)) return UriParts.Hostname.WithLowerParts();
            else if (!detectedParts.HasFlag(UriParts.HostnamePortSeperator)) return detectedParts;
            else if (!detectedParts.HasFlag(UriParts.Port)) return UriParts.Port.WithLowerParts();
            else if (!detectedParts.HasFlag(UriParts.PortPathSeperator)) return detectedParts;
            else if (!detectedParts.HasFlag(UriParts.Path)) return UriParts.Path.WithLowerParts();
            else if (!detectedParts.HasFlag(UriParts.PathQueryArgsSeperator)) return detectedParts;
            else if (!detectedParts.HasFlag(UriParts.QueryArgs)) return UriParts.QueryArgs.WithLowerParts();
            else if (!detectedParts.HasFlag(UriParts.QueryArgsFragmentSeperator)) return detectedParts;
            if (!detectedParts.HasFlag(UriParts.Fragment)) return UriParts.Fragment.WithLowerParts();

            return detectedParts;
        }

        /// <summary>
        /// The constructor links the new node after previous by setting previous.Next, which would
        /// replace any existing successor, so Tokenize only creates nodes at the tail.
        /// </summary>
        private class Node : INode
        {
            private string _value;

            public Node([CanBeNull] Node previous)
            {
                Type = NodeType.Undefined;
                Previous = previous;
                if (Previous != null)
                {
                    Previous.Next = this;
                }
            }

            public UriParts DetectedParts { get; set; }

            /// <summary>
            /// Union over every later node; DownstreamDetectedParts does the same over earlier
            /// nodes. Each call walks the list, so PossibleParts and Hints take time linear in its
            /// length.
            /// </summary>
            private UriParts UpstreamDetectedParts
            {
                get
                {
                    var parts = UriParts.None;
                    for (var node = Next; node != null; node = node.Next)
                    {
                        parts |= node.DetectedParts;
                    }

                    return parts;
                }
            }

            private UriParts DownstreamDetectedParts
            {
                get
                {
                    var parts = UriParts.None;
                    for (var node = Previous; node != null; node = node.Previous)
                    {
                        parts |= node.DetectedParts;
                    }

                    return parts;
                }
            }

            /// <summary>
            /// Ignores the node's own DetectedParts and narrows All by its neighbours. It excludes
            /// parts up to the highest part seen before the node and from the lowest part seen
            /// after it. When ManyOccurrencesAllowed holds for such a boundary part, LowerParts or
            /// HigherParts is used instead, so that part itself stays possible. This is how a
            /// parameter node, which has no detected parts, gets classified.
            /// </summary>
            public UriParts PossibleParts
            {
                get
                {
                    var downstreamHighest = DownstreamDetectedParts.Highest();
                    var upstreamLowest = UpstreamDetectedParts.Lowest();

                    var lower = UriParts.None;
                    if (DownstreamDetectedParts != UriParts.None)
                    {
                        lower = downstreamHighest.ManyOccurrencesAllowed()
                            ? downstreamHighest.LowerParts()
                            : downstreamHighest.WithLowerParts();
                    }

                    var higher = UriParts.None;
                    if (UpstreamDetectedParts != UriParts.None)
                    {
                        higher = upstreamLowest.ManyOccurrencesAllowed()
                            ? upstreamLowest.HigherParts()
                            : upstreamLowest.WithHigherParts();
                    }


                    var partsToIgnore = lower | higher;


                    // XOR with All drops the excluded flags; when no other node has detected
                    // parts, nothing is excluded and the result is All.
                    return UriParts.All ^ partsToIgnore;
                }
            }

            public NodeType Type { get; set; }

            /// <summary>
            /// Markers give a hint only for the query's '=' and '&amp;'. When PossibleParts is All,
            /// the hint reflects only the node's position in the list. Narrower results need both
            /// neighbours present.
            /// </summary>
            public UriPartHint Hints
            {
                get
                {
                    if (Type == NodeType.Marker)
                    {
                        if (DetectedParts.HasFlag(UriParts.QueryArgs))
                        {
                            switch (Value)
                            {
                                case "=":
                                    return UriPartHint.QueryArgsAssignment;
                                case "&":
                                    return UriPartHint.QueryArgsSeperator;
                            }
                        }

                        return UriPartHint.None;
                    }

                    var possibleParts = PossibleParts;

                    if (possibleParts == UriParts.All)
                    {
                        if (Previous == null && Next == null) return UriPartHint.None;
                        if (Previous == null) return UriPartHint.CompleteUrlStartSegment;
                        if (Next == null) return UriPartHint.CompleteUrlEndSegment;
                        return UriPartHint.CompleteUrlMiddleSegment;
                    }

                    if (Previous == null || Next == null) return UriPartHint.None;
                    // Right after "//", a node is HostnameComplete before the hostname-port ':',
                    // HostnameCompleteWithPort before the port-path '/', and HostnameStartSegment
                    // otherwise. Deeper in the hostname, it is a middle segment when hostname text
                    // or its ':' follows later.
                    if (possibleParts == UriParts.Hostname)
                    {
                        if (Previous.DetectedParts.HasFlag(UriParts.SchemeHostnameSeperator))
                        {
                            if (Next.DetectedParts.HasFlag(UriParts.HostnamePortSeperator))
                                return UriPartHint.HostnameComplete;
                            if (Next.DetectedParts.HasFlag(UriParts.PortPathSeperator))
                                return UriPartHint.HostnameCompleteWithPort;
                            return UriPartHint.HostnameStartSegment;
                        }

                        var detectedUpstreamParts = UpstreamDetectedParts;
                        if (detectedUpstreamParts.HasFlag(UriParts.Hostname) ||
                            detectedUpstreamParts.HasFlag(UriParts.HostnamePortSeperator))
                            return UriPartHint.HostnameMiddleSegment;
                        return UriPartHint.HostnameSegmentWithPort;
                    }

                    if (possibleParts ==
                        (UriParts.Hostname | UriParts.HostnamePortSeperator | UriParts.Port))
                        return UriPartHint.HostnameSegment;
                            
                    // For "/{p}?", {p} sits between the port-path marker and '?' and is
                    // PathComplete; between other markers it is PathSegmentEncapsulated.
                    if(possibleParts == UriParts.Path)
                    {
                        // We can assume this is a complet path because <path><? <- we are here
                        if (Previous.DetectedParts.HasFlag(UriParts.PortPathSeperator) && Next.DetectedParts.HasFlag(UriParts.PathQueryArgsSeperator)) return UriPartHint.PathComplete;
                        if (Previous.Type == NodeType.Marker && Next.Type == NodeType.Marker)
                            return UriPartHint.PathSegmentEncapsulated;
                        return UriPartHint.PathSegment;
                    }

                    // Looks for the nearest '=' or '&' backward, stopping at '?', and forward,
                    // stopping at '#'. For "?{k}={v}&{p}": {k} is QueryArgsKey, {v} follows '='
                    // and is QueryArgsValue, and {p} follows '&' with nothing after it, so it is
                    // QueryArgsParam. Type is tested first, so only marker Hints are evaluated,
                    // and those return without recursing.
                    if (possibleParts == UriParts.QueryArgs)
                    {
                        var downStreamSeperator = FindDownstream(n =>
                            n.Type == NodeType.Marker &&
                            (n.Hints == UriPartHint.QueryArgsAssignment || n.Hints == UriPartHint.QueryArgsSeperator)
                            , n => n.DetectedParts.HasFlag(UriParts.PathQueryArgsSeperator));
                        var upstreamSeperator = FindUpstream(n =>
                            n.Type == NodeType.Marker &&
                            (n.Hints == UriPartHint.QueryArgsAssignment || n.Hints == UriPartHint.QueryArgsSeperator)
                            , n => n.DetectedParts.HasFlag(UriParts.QueryArgsFragmentSeperator));

                        if (downStreamSeperator == null && upstreamSeperator == null) return UriPartHint.QueryArgsComplete;
                        if (downStreamSeperator == null)
                            return upstreamSeperator.Hints == UriPartHint.QueryArgsAssignment
                                ? UriPartHint.QueryArgsKey
                                : UriPartHint.QueryArgsParam;
                        if (downStreamSeperator.Hints == UriPartHint.QueryArgsAssignment) return UriPartHint.QueryArgsValue;
                        return upstreamSeperator?.Hints == UriPartHint.QueryArgsAssignment
                            ? UriPartHint.QueryArgsKey
                            : UriPartHint.QueryArgsParam;
                    }

                    return UriPartHint.None;
                }
            }

            public string Value
            {
                get => _value;
                // Any assignment, even null, promotes an Undefined node to Data; setNext relies on
                // this to know the node is in use, while Marker and Parameter types are kept.
                set
                {
                    _value = value;
                    if (Type == NodeType.Undefined)
                    {
                        Type = NodeType.Data;
                    }
                }
            }

            [CanBeNull] public Node Previous { get; set; }

            [CanBeNull] public Node Next { get; set; }
            INode INode.Previous => Previous;

            INode INode.Next => Next;

            /// <summary>
            /// breakPredicate is tested first, so a boundary node ends the search with null even if
            /// it also matches predicate; FindUpstream mirrors this toward the tail.
            /// </summary>
            [CanBeNull]
            private Node FindDownstream(Predicate<Node> predicate, Predicate<Node> breakPredicate = null)
            {
                breakPredicate = breakPredicate ?? (n => false);
                for (var node = Previous; node != null; node = node.Previous)
                {
                    if (breakPredicate(node)) return null;
                    if (predicate(node)) return node;
                }

                return null;
            }

            [CanBeNull]
            private Node FindUpstream(Predicate<Node> predicate, Predicate<Node> breakPredicate = null)
            {
                breakPredicate = breakPredicate ?? (n => false);
                for (var node = Next; node != null; node = node.Next)
                {
                    if (breakPredicate(node)) return null;
                    if (predicate(node)) return node;
                }

                return null;
            }

            public override string ToString() => $"{Value} -  ({DetectedParts}) [{PossibleParts}][{Hints}]";

            /// <summary>
            /// Type is assigned before Value so the setter keeps Marker or Parameter. Returning
            /// this lets Tokenize chain the call after setNext.
            /// </summary>
            public Node Set(NodeType type, UriParts detectedParts, string value)
            {
                Type = type;
                DetectedParts = detectedParts;
                Value = value;
                return this;
            }

            public Node Set(NodeType type, string value)
            {
                Type = type;
                Value = value;
                return this;
            }

            public Node Set(NodeType type)
            {
                Type = type;
                return this;
            }

            public Node Set(string value)
            {
                Value = value;
                return this;
            }
        }

        public interface INode
        {
            UriParts DetectedParts { get; }
            UriParts PossibleParts { get; }
            NodeType Type { get; }
            UriPartHint Hints { get; }

            [CanBeNull]
            string Value { get; }

            [CanBeNull]
            INode Previous { get; }

            [CanBeNull]
            INode Next { get; }
        }
    }
}
