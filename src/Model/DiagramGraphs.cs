/*
 * Turns a loaded XBRL document into Graphviz DOT text and writes it under a Tapioca folder in the
 * Personal folder. It can draw a link role's networks, a dimensional relationship set, the formula
 * resources around a chosen assertion, or the DTS's schema and linkbase references. Each public
 * method writes a digraph header into a StringBuilder, lets private helpers append clusters, nodes
 * and edges to that same builder, then closes the graph and writes the file. Node ids are
 * concatenated names and role strings, so an edge reaches a declared node only when it is built
 * from the same pieces. The static xbrlDoc must be set before the role lookup and the DTS helpers
 * read it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using WMM.Tapioca;
using WMM.Tapioca.Linkbase;
using WMM.Tapioca.Taxonomy;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using WMM.Tapioca.Formula;
using WMM.Tapioca.Formula.Filters;
using WMM.Tapioca.XbrlDimension;


namespace TapiocaWpf.Model
{
    /// <summary>
    /// The only fields are static, so all instances and all calls share the current document and
    /// the cluster counter.
    /// </summary>
    public class DiagramGraphs
    {
        /// <summary>
        /// Read by GetDefinitionOfRoleType and by the DTS helpers. It is assigned only in
        /// CreateDotFile and CreateDTSDotFile and is never cleared, so it keeps the last document
        /// passed to either of them.
        /// </summary>
        private static XbrlDocument xbrlDoc;

        /// <summary>
        /// Writes the arcs of every network whose link element is linkbase + "Link" and whose role
        /// definition equals selectedNodeId, one gray cluster per matching network. For example,
        /// "presentation" matches presentationLink networks and writes presentationGraph.dot, while
        /// "dimension" is handed to CreateDimensionalDotFile instead. pathToDotFile hands the
        /// written path back through the ref parameter.
        /// </summary>
        public void CreateDotFile(string selectedNodeId, string linkbase, XbrlDocument xbrlDocument, ref string pathToDotFile)
        {
            // Stored in the static field first, because GetDefinitionOfRoleType, here and in
            // CreateDimensionalDotFile, reads the static copy rather than a parameter.
            xbrlDoc = xbrlDocument;
            DTS dts = xbrlDocument.Dts;

			if (File.Exists(linkbase + "Graph.dot"))
			{
				File.Delete(linkbase + "Graph.dot");
			}
			// Set before the dimension branch, so the caller gets a path there too.
			// CreateDimensionalDotFile then overwrites it with the same name, since "dimension" +
			// "Graph.dot" is dimensionGraph.dot.
			pathToDotFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Tapioca\" + linkbase + "Graph.dot";

			// The dimensional drawing comes from the DTS's dimensional relationship sets rather
			// than NetworkGraphs. It therefore returns early, and none of the header below is
			// written.
			if (linkbase == "dimension")
			{
				CreateDimensionalDotFile(selectedNodeId, xbrlDocument, ref pathToDotFile);
				return;
			}

			StringBuilder content = new StringBuilder();
            // The graph name follows the linkbase, e.g. digraph presentationGraph. The node
            // default shape=record draws each concept as a box.
            content.AppendLine("digraph " + linkbase + "Graph {");
            content.AppendLine("graph [fontsize=10 fontname=\"Verdana\" compound=true];");
            content.AppendLine("node [shape=record fontsize=10 fontname=\"Verdana\"];");
			content.AppendLine("edge[color = blue];");
			content.AppendLine("concentrate = red;");

			// k counts only the clusters actually written. Subgraph names starting with "cluster"
			// make Graphviz draw a boxed group, and the number keeps two matching networks (same
			// role, different arcrole) apart. For example, two matches give cluster_0 and
			// cluster_1.
			int k = 0;
            foreach (NetworkGraph networkGraph in xbrlDocument.Dts.NetworkGraphs)
			{
                // Item1 holds the link element name and is compared case-sensitively. Item2 is
                // used as the link role URI, and Item4 as the arcrole in the cluster label and in
                // the node ids.
                if (networkGraph.TupleNG.Item1.Equals(linkbase + "Link"))
				{
					// selectedNodeId is compared with the role's definition text. When the role
					// has no definition, or no RoleType matches, it is compared with the role URI
					// instead, so the caller must pass that same text.
					string definition = GetDefinitionOfRoleType(networkGraph.TupleNG.Item2);
					if (definition == selectedNodeId)
					{
						content.AppendLine("subgraph \"cluster_" + k + "\" {");
						content.AppendLine("\tlabel = \"linkrole:" + networkGraph.TupleNG.Item2 + "  arcrole:" + networkGraph.TupleNG.Item4 + "\";");
						content.AppendLine("\tstyle=filled;");
						content.AppendLine("\tcolor=gray;");
						// Arc endpoints are locator labels local to the arc's extended link, so
						// they are resolved within arc.ExtendedLinkParent. Each label must lead to
						// a locator whose href names a concept, since the results are dereferenced
						// directly.
						foreach (Arc arc in networkGraph.NetworkRelationships)
						{
							Locator to = dts.GetLocator(arc.ExtendedLinkParent.Locators, arc.ToId);
							Concept toConcept = dts.GetConceptByID(to.HrefResourceId);
							Locator from = dts.GetLocator(arc.ExtendedLinkParent.Locators, arc.FromId);
							Concept fromConcept = dts.GetConceptByID(from.HrefResourceId);

							// Keeps only the text after the last '/', so an arcrole ending in
							// /parent-child labels its edges parent-child. A string with no '/'
							// stays whole, because LastIndexOf returns -1 and Substring(0)
							// follows.
							string arcrole = networkGraph.TupleNG.Item4.Substring(networkGraph.TupleNG.Item4.LastIndexOf('/') + 1);

							// Node ids prefix the concept name with the role and arcrole. A
							// concept used twice in one network is therefore one node, while the
							// same concept in another matching network is a separate node in its
							// own cluster. Redeclaring a node on every arc only repeats its label.
							content.AppendLine("\t\"" + networkGraph.TupleNG.Item2 + networkGraph.TupleNG.Item4 + fromConcept.Name + "\" [label=\"" + fromConcept.Name + "\"];");
							content.AppendLine("\t\"" + networkGraph.TupleNG.Item2 + networkGraph.TupleNG.Item4 + toConcept.Name + "\" [label=\"" + toConcept.Name + "\"];");

							// The edge label is the short arcrole, plus a weight line only when
							// Weight is nonzero. For example, weight 1 gives summation-item
							// followed by weight=1 on the next line, and a weight of 0 shows the
							// arcrole alone.
							string value = "";
							if (arc.Weight != 0)
							{
								value = "\nweight=" + arc.Weight;
							}
							// Weight -1 is singled out with a red edge. Any other value, including
							// other negatives, keeps the default blue set in the header.
							if (arc.Weight == -1)
							{
								content.AppendLine("\t\"" + networkGraph.TupleNG.Item2 + networkGraph.TupleNG.Item4 + fromConcept.Name + "\" -> \"" + networkGraph.TupleNG.Item2 + networkGraph.TupleNG.Item4 + toConcept.Name + "\" [fontsize=8 fontcolor = grey25 fontname=Verdana color=red,label=\"" + arcrole + value + "\"];");
							}
							else
							{
								content.AppendLine("\t\"" + networkGraph.TupleNG.Item2 + networkGraph.TupleNG.Item4 + fromConcept.Name + "\" -> \"" + networkGraph.TupleNG.Item2 + networkGraph.TupleNG.Item4 + toConcept.Name + "\" [fontsize=8 fontcolor = grey25 fontname=Verdana,label=\"" + arcrole + value + "\"];");
							}
						}
						// Closes this network's cluster. k advances only here, so the numbering
						// stays dense over the matches.
						content.AppendLine("}");
						content.AppendLine("");
						k++;
					}
				}
			}

			// Closing brace of the digraph. File.WriteAllText replaces any existing file at the
			// path and throws if the Tapioca folder does not exist.
			content.AppendLine("}");
			File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Tapioca\" + linkbase + "Graph.dot", content.ToString());
        }

		/// <summary>
		/// A linear search of the static document's role types, where the first RoleType with an
		/// equal URI decides. Its Definition is returned when present and the URI itself otherwise,
		/// and an unknown URI also comes back unchanged. The result is therefore never null for a
		/// non-null roleUri.
		/// </summary>
		private static string GetDefinitionOfRoleType(string roleUri)
		{
			foreach (RoleType roleType in xbrlDoc.Dts.RoleTypes)
			{
				if (roleType.RoleUri.Equals(roleUri))
				{
					if (roleType.Definition != null)
					{
						return roleType.Definition;
					}
					else
					{
						return roleUri;
					}
				}
			}
			return roleUri;
		}

		/// <summary>
		/// Writes one cluster per dimensional relationship set, but adds nodes and edges only for
		/// the set whose role definition equals selectedNodeId. The others hold just their label.
		/// Inside the chosen set, each consecutive-relationships chain is drawn from the primary
		/// item through the hypercube and dimensions down to every domain member. The xbrlDoc
		/// parameter hides the static field, yet the role lookup reads the static one, so callers
		/// set that field first, as CreateDotFile does.
		/// </summary>
		public void CreateDimensionalDotFile(string selectedNodeId, XbrlDocument xbrlDoc, ref string pathToDotFile)
		{
			// Set for each consecutive set from its compositor and used by every edge label of
			// that chain. The gray start value is replaced before any use.
			string fontColor = "grey";
			// Cluster numbers start at 1 and advance for every relationship set, selected or not,
			// so the cluster names follow the order of the sets.
			int j = 1;

			var content = new StringBuilder();
			content.AppendLine("digraph DimensionalGraph {");
			content.AppendLine("graph [fontsize=10 fontname=\"Verdana\" compound=true];");
			content.AppendLine("node [shape=ellipse fontsize=10 fontname=\"Verdana\"];");
			content.AppendLine("edge[color = blue];");
			content.AppendLine("concentrate = red;");

			foreach (DimensionalRelationshipSet dimensionalRelationshipSet in xbrlDoc.Dts.DtsDimension.DimensionalRelationshipSets)
			{
				string roleUri = dimensionalRelationshipSet.DRSRole;

				// The cluster header and the closing brace at the end of the loop body are written
				// for every set. Only the body in between depends on the selection.
				content.AppendLine("subgraph cluster_" + j + " {");
				content.AppendLine("\tlabel = \"" + dimensionalRelationshipSet.DRSRole + "\";");

				string label = GetDefinitionOfRoleType(dimensionalRelationshipSet.DRSRole);

				// The same text comparison as in CreateDotFile: the definition when the role has
				// one, otherwise the role URI.
				if (label == selectedNodeId)
				{
					foreach (ConsecutiveRelationshipsSet consecutiveRelationshipsSet in dimensionalRelationshipSet.ConsecutiveRelationshipsSets)
					{
						// Path.GetFileName returns the text after the last slash of the compositor
						// arcrole. An arcrole ending in /all therefore draws blue edges with black
						// labels, and any other, such as one ending in /notAll, draws red edges
						// with red labels.
						if (Path.GetFileName(consecutiveRelationshipsSet.HasHypercube.Compositor) == "all")
						{
							// A bare edge[...] statement sets the default for edges declared after
							// it inside this cluster, so it must come before this chain's edges.
							content.AppendLine("\tedge[color = blue];");
							fontColor = "black";
						}
						else
						{
							content.AppendLine("\tedge[color = red];");
							fontColor = "red";
						}
						// The cluster's color. It is written once per consecutive set, so a
						// relationship set with several chains repeats the same statement.
						content.AppendLine("\tcolor=lightgrey;");

						// The primary item's node id pairs its name with the has-hypercube source
						// role, so the same primary item under another role is a distinct node.
						string sourceRoleHasHyper = consecutiveRelationshipsSet.HasHypercube.SourceRole;
						// Inheritances are scanned across the whole DTS and kept only when they
						// start at this chain's primary item (compared by Id) in this set's role.
						// Each inherited item is drawn gray, with an edge to this chain's
						// hypercube labeled like the has-hypercube edge.
						foreach (Inheritance inheritance in xbrlDoc.Dts.DtsDimension.Inheritances)
						{
							// The inherited items' ids use the inheritance's target role when it
							// has one, and its source role otherwise. The value is computed once
							// per inheritance, even for the ones the test below skips.
							string targetRolePrimary = inheritance.TargetRole != null ? inheritance.TargetRole.AbsoluteUri : inheritance.SourceRole;

							foreach (Concept primaryItem in inheritance.PrimaryItemsInherited)
							{
								// The test depends only on the inheritance and the chain, not on
								// primaryItem, so it passes either all of an inheritance's items
								// or none of them.
								if (inheritance.PrimaryItem.Id.Equals(consecutiveRelationshipsSet.HasHypercube.PrimaryItem.Id) && inheritance.SourceRole.Equals(dimensionalRelationshipSet.DRSRole))
								{
									content.AppendLine("\t\"" + primaryItem.Name + targetRolePrimary + "\" [style = filled, fillcolor = gray, label=\"" + primaryItem.Name + "\"];");
									// Targets Hypercube.Concept.Name + EffectiveRole, the id the
									// hypercube node gets below. This edge therefore attaches to
									// that aquamarine box even though it is written before it.
									content.AppendLine("\t\"" + primaryItem.Name + targetRolePrimary + "\" -> \"" + consecutiveRelationshipsSet.HasHypercube.Hypercube.Concept.Name + consecutiveRelationshipsSet.HasHypercube.EffectiveRole + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"" + Path.GetFileName(consecutiveRelationshipsSet.HasHypercube.Compositor) + (consecutiveRelationshipsSet.HasHypercube.Closed ? "\nclosed" : "") + "\"];");
								}
							}
						}

						// The primary item is drawn white with a thick border, and the hypercube
						// as an aquamarine box3d. The edge carries the compositor's last segment,
						// plus a second line reading closed when Closed is true.
						content.AppendLine("\t\"" + consecutiveRelationshipsSet.HasHypercube.PrimaryItem.Name + sourceRoleHasHyper + "\" [style = filled, fillcolor = white, penwidth=2, label=\"" + consecutiveRelationshipsSet.HasHypercube.PrimaryItem.Name + "\"];");
						content.AppendLine("\t\"" + consecutiveRelationshipsSet.HasHypercube.Hypercube.Concept.Name + consecutiveRelationshipsSet.HasHypercube.EffectiveRole + "\" [shape=box3d, style = filled, fillcolor = aquamarine, label=\"" + consecutiveRelationshipsSet.HasHypercube.Hypercube.Concept.Name + "\"];");
						content.AppendLine("\t\"" + consecutiveRelationshipsSet.HasHypercube.PrimaryItem.Name + sourceRoleHasHyper + "\" -> \"" + consecutiveRelationshipsSet.HasHypercube.Hypercube.Concept.Name + consecutiveRelationshipsSet.HasHypercube.EffectiveRole + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"" + Path.GetFileName(consecutiveRelationshipsSet.HasHypercube.Compositor) + (consecutiveRelationshipsSet.HasHypercube.Closed ? "\nclosed" : "") + "\"];");

						// Each hypercube-dimension edge starts at the hypercube name + this
						// relationship's SourceRole. It meets the hypercube box only when that
						// role equals the has-hypercube EffectiveRole; otherwise Graphviz adds a
						// separate unstyled node.
						foreach (HypercubeDimension hypercubeDimension in consecutiveRelationshipsSet.HypercubeDimensions)
						{
							string sourceRoleHypercube = hypercubeDimension.SourceRole;

							// The dimension node id is the name + the hypercube-dimension
							// EffectiveRole, and the dimension-domain edges below must start from
							// that same string.
							content.AppendLine("\t\"" + hypercubeDimension.Dimension.Concept.Name + hypercubeDimension.EffectiveRole + "\" [label=\"" + hypercubeDimension.Dimension.Concept.Name + "\"];");
							content.AppendLine("\t\"" + hypercubeDimension.Hypercube.Concept.Name + sourceRoleHypercube + "\" -> \"" + hypercubeDimension.Dimension.Concept.Name + hypercubeDimension.EffectiveRole + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"hypercube-dimension\"];");


							// Drawn only when the dimension has a default member. Its id adds
							// DefaultDimensionRole and the suffix dimension-default, so it stays
							// apart from a node for the same concept drawn as a domain member.
							if (hypercubeDimension.Dimension.DefaultConcept != null)
							{
								// The label drops every '.' from the default's name, while the
								// node id keeps them.
								content.AppendLine("\t\"" + hypercubeDimension.Dimension.DefaultConcept.Name + hypercubeDimension.Dimension.DefaultDimensionRole + "dimension-default\" [label=\"" + hypercubeDimension.Dimension.DefaultConcept.Name.Replace(".", "") + "\"];");
								content.AppendLine("\t\"" + hypercubeDimension.Dimension.Concept.Name + hypercubeDimension.EffectiveRole + "\" -> \"" + hypercubeDimension.Dimension.DefaultConcept.Name + hypercubeDimension.Dimension.DefaultDimensionRole + "dimension-default\" [fontsize=8 fontcolor = red fontname=Verdana,label=\"dimension-default\"];");
							}

							// Domains are paired with this dimension using ==, and only the
							// dimension-domain relationships of the same consecutive set are
							// considered.
							foreach (DimensionDomain dimensionDomain in consecutiveRelationshipsSet.DimensionDomains)
							{
								if (dimensionDomain.Dimension == hypercubeDimension.Dimension)
								{
									string sourceRoleDimensionDomain = dimensionDomain.SourceRole;

									// The domain node id is the domain name + the dimension-domain
									// EffectiveRole. The edge starts at the dimension name + this
									// relationship's SourceRole, so it joins the dimension node
									// only when that role equals the hypercube-dimension
									// EffectiveRole.
									content.AppendLine("\t\"" + dimensionDomain.Domain.Concept.Name + dimensionDomain.EffectiveRole + "\" [label=\"" + dimensionDomain.Domain.Concept.Name + "\"];");
									content.AppendLine("\t\"" + dimensionDomain.Dimension.Concept.Name + sourceRoleDimensionDomain + "\" -> \"" + dimensionDomain.Domain.Concept.Name + dimensionDomain.EffectiveRole + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"dimension-domain\"];");

									// Members are matched to the domain by concept name, not by
									// object. Only the domain's direct children pass this test;
									// deeper levels come from GetAllDescendents below.
									foreach (DomainMember domainMember in consecutiveRelationshipsSet.DomainMembers)
									{
										string sourceRoleDomainMember = domainMember.SourceRole;
										if (dimensionDomain.Domain.Concept.Name.Equals(domainMember.Domain.Name))
										{
											// A member with usable false gets an HTML-like label
											// (the <...> form) whose two table rows show
											// domain-member in blue and usable=false in red.
											// Usable members get a plain label in the chain's font
											// color.
											if (!domainMember.Usable)
											{
												content.AppendLine("\t\"" + domainMember.Member.Name + domainMember.EffectiveRole + "\" [label=\"" + domainMember.Member.Name + "\"];");
												content.AppendLine("\t\"" + domainMember.Domain.Name + sourceRoleDomainMember + "\" -> \"" + domainMember.Member.Name + domainMember.EffectiveRole + "\" [fontsize=8  fontname=Verdana,label=<<table cellpadding=\"0\" cellborder=\"0\" cellspacing=\"0\" border=\"0\"><tr><td><font color=\"#0000FF\">domain-member</font></td></tr><tr><td><font color=\"#FF0000\">usable=false</font></td></tr></table>>];");
											}
											else
											{
												content.AppendLine("\t\"" + domainMember.Member.Name + domainMember.EffectiveRole + "\" [label=\"" + domainMember.Member.Name + "\"];");
												content.AppendLine("\t\"" + domainMember.Domain.Name + sourceRoleDomainMember + "\" -> \"" + domainMember.Member.Name + domainMember.EffectiveRole + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"domain-member\"];");
											}
											// These three lines become a C-style comment in the
											// DOT text, which Graphviz ignores. They only mark
											// where the descendants start when the file is read as
											// text.
											content.AppendLine("/*");
											content.AppendLine("* Descendents domainMember");
											content.AppendLine("*/");
											// Descendants of this member, gathered depth-first
											// from the same consecutive set, are drawn in beige.
											// Their ids use the direct child's EffectiveRole
											// rather than each descendant's own, so the whole
											// subtree under one child shares that role in its ids.
											foreach (DomainMember descendent in GetAllDescendents(domainMember.Member, consecutiveRelationshipsSet.DomainMembers))
											{
												// Each descendant edge starts at its parent's name +
												// its own SourceRole. It reaches the parent's node
												// only when that role equals the one used in the
												// parent's id.
												string sourceRoleDescendents = descendent.SourceRole;
												// The same usable split as for direct members: a
												// two-row HTML-like label when not usable, otherwise
												// domain-member in the chain's font color. Both
												// cases keep the beige fill.
												if (!descendent.Usable)
												{
													content.AppendLine("\t\"" + descendent.Member.Name + domainMember.EffectiveRole + "\" [style = filled, fillcolor = beige, label=\"" + descendent.Member.Name + "\"];");
													content.AppendLine("\t\"" + descendent.Domain.Name + sourceRoleDescendents + "\" -> \"" + descendent.Member.Name + domainMember.EffectiveRole + "\" [fontsize=8  fontname=Verdana,label=<<table cellpadding=\"0\" cellborder=\"0\" cellspacing=\"0\" border=\"0\"><tr><td><font color=\"#0000FF\">domain-member</font></td></tr><tr><td><font color=\"#FF0000\">usable=false</font></td></tr></table>>];");
												}
												else
												{
													content.AppendLine("\t\"" + descendent.Member.Name + domainMember.EffectiveRole + "\" [style = filled, fillcolor = beige, label=\"" + descendent.Member.Name + "\"];");
													content.AppendLine("\t\"" + descendent.Domain.Name + sourceRoleDescendents + "\" -> \"" + descendent.Member.Name + domainMember.EffectiveRole + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"domain-member\"];");
												}
											}

										}
									}
								}
							}
						}
					}
				}
				content.AppendLine("}");
				content.AppendLine("");
				j++;
			}
			// pathToDotFile is assigned only after the whole text is built. When this method is
			// called directly and something above throws, the caller's value is left as it was on
			// entry.
			content.AppendLine("}");
			pathToDotFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Tapioca\dimensionGraph.dot";
			File.WriteAllText(pathToDotFile, content.ToString());
		}

        /// <summary>
        /// Walks the outgoing arcs from fromLocator depth-first. It draws each arc's two concepts
        /// as gray nodes keyed by name plus namespace, links them with an edge, then recurses into
        /// the arc's target locator. The recursion stops at a locator whose OutArcs is empty.
        /// </summary>
        private void DrawPrimaryItemsInherited(XbrlDocument xbrlDoc, string fontColor, StringBuilder content, Locator fromLocator)
        {
            foreach (Arc outArc in fromLocator.OutArcs)
            {
                // Both ends are resolved by label within the arc's extended link. Each label must
                // match a locator, since HrefResourceId is read from the result directly.
                Locator from = GetLocator(outArc, outArc.FromId);
                Concept fromConcept = xbrlDoc.Dts.GetConceptByID(from.HrefResourceId);
                Locator to = GetLocator(outArc, outArc.ToId);
                Concept toConcept = xbrlDoc.Dts.GetConceptByID(to.HrefResourceId);

                // Ids use the concept's namespace instead of a role. The same concept reached
                // through different arcs is therefore one node, and repeated declarations only
                // restate it.
                content.AppendLine("\t\"" + fromConcept.Name + fromConcept.SchemaElement.QualifiedName.Namespace + "\" [style = filled, fillcolor = gray, label=\"" + fromConcept.Name + "\"];");
                content.AppendLine("\t\"" + toConcept.Name + toConcept.SchemaElement.QualifiedName.Namespace + "\" [style = filled, fillcolor = gray, label=\"" + toConcept.Name + "\"];");

                content.AppendLine("\t\"" + fromConcept.Name + fromConcept.SchemaElement.QualifiedName.Namespace + "\" -> \"" + toConcept.Name + toConcept.SchemaElement.QualifiedName.Namespace + "\" [fontsize=8 fontcolor=gray fontname=Verdana,label=\"domain-member\nhypercube Inherited\"];");
                DrawPrimaryItemsInherited(xbrlDoc, fontColor, content, to);
            }
        }

        /// <summary>
        /// Returns the first locator of the arc's extended link whose Label equals label under
        /// ordinal, case-sensitive string equality, or null when none matches. label must not be
        /// null, because Equals is called on it.
        /// </summary>
        protected Locator GetLocator(Arc arc, string label)
        {
            foreach (Locator locator in arc.ExtendedLinkParent.Locators)
            {
                if (label.Equals(locator.Label))
                {
                    return locator;
                }
            }
            return null;
        }

        /// <summary>
        /// Cluster counter for value, existence and consistency assertions. Being static, it keeps
        /// increasing across calls and files and is never reset.
        /// </summary>
        private static int clusterCounter = 1;

        /// <summary>
        /// Draws, in this order: every assertion set with its members; the value, existence and
        /// consistency assertions whose prefixed id equals treeViewId; then every formula of the
        /// DTS, without any selection. treeViewId has the form kind + space + Id, or + Label when
        /// Id is null, e.g. "valueAssertion va1".
        /// </summary>
        public static void CreateFormulaDotFile(string treeViewId, XbrlDocument xbrlDoc, ref string pathToDotFile)
        {
            if (File.Exists("formulaGraph.dot"))
            {
                File.Delete("formulaGraph.dot");
            }
            // Assigned through the ref parameter before any drawing, so the caller already holds
            // the path even if a helper throws later.
            pathToDotFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Tapioca\formulaGraph.dot";

            // One label color is used for every edge of the formula drawing.
            string fontColor = "cornflowerblue";

            var content = new StringBuilder();
            // The digraph name is only the DOT graph id; it does not affect the file name.
            content.AppendLine("digraph DimensionalGraph {");
            content.AppendLine("graph [fontsize=10 fontname=\"Verdana\" compound=true];");
            content.AppendLine("node [shape=ellipse fontsize=10 fontname=\"Verdana\"];");
            content.AppendLine("edge[color = blue];");
            content.AppendLine("concentrate = red;");

            // Assertion sets go first, so their nodes and edges come before the clusters. Within a
            // set, existence assertions are always drawn, while value and consistency assertions
            // appear only when they match treeViewId.
            CreateAssertionSet(treeViewId, xbrlDoc, fontColor, content);
            CreateValueAssertion(xbrlDoc.Dts.DtsFormula.ValueAssertions, treeViewId, xbrlDoc, fontColor, content);
            CreateExistenceAssertion(xbrlDoc.Dts.DtsFormula.ExistenceAssertions, false, treeViewId, xbrlDoc, fontColor, content);
            CreateConsistencyAssertion(xbrlDoc.Dts.DtsFormula.ConsistencyAssertions, treeViewId, xbrlDoc, fontColor, content);
            // Formulas are drawn outside any cluster, after every cluster has closed.
            CreateFormula(xbrlDoc, fontColor, content);

            content.AppendLine("}");
            File.WriteAllText(pathToDotFile, content.ToString());
        }

        /// <summary>
        /// For each assertion set, declares an aquamarine box keyed by the set's Label and draws an
        /// assertion-set edge to node ids equal to each member's Id. It then hands the members to
        /// the same per-kind drawing methods used for the DTS-level lists.
        /// </summary>
        private static void CreateAssertionSet(string treeViewId, XbrlDocument xbrlDoc, string fontColor, StringBuilder content)
        {
            foreach (AssertionSet assertionSet in xbrlDoc.Dts.DtsFormula.AssertionSets)
            {
                content.AppendLine("\t\"" + assertionSet.Label + "\" [shape=box, style = filled, fillcolor = aquamarine, label=\"AssertionSet\n" + assertionSet.Label + "\"];");
                foreach (ValueAssertion valueAssertion in assertionSet.ValueAssertions)
                {
                    content.AppendLine("\t\"" + assertionSet.Label + "\" -> \"" + valueAssertion.Id + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-set\"];");
                }
                CreateValueAssertion(assertionSet.ValueAssertions, treeViewId, xbrlDoc, fontColor, content);

                foreach (ExistenceAssertion existenceAssertion in assertionSet.ExistenceAssertions)
                {
                    content.AppendLine("\t\"" + assertionSet.Label + "\" -> \"" + existenceAssertion.Id + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-set\"];");
                }
                // Passing true makes CreateExistenceAssertion draw every existence assertion of
                // the set, each in its own cluster, regardless of treeViewId.
                CreateExistenceAssertion(assertionSet.ExistenceAssertions, true, treeViewId, xbrlDoc, fontColor, content);

                foreach (ConsistencyAssertion consistencyAssertion in assertionSet.ConsistencyAssertions)
                {
                    content.AppendLine("\t\"" + assertionSet.Label + "\" -> \"" + consistencyAssertion.Id + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-set\"];");
                }
                CreateConsistencyAssertion(assertionSet.ConsistencyAssertions, treeViewId, xbrlDoc, fontColor, content);
            }
        }

        /// <summary>
        /// The assertionId parameter carries the selected tree id, and only the value assertion
        /// whose prefixed id matches is drawn. That id then names the cluster and prefixes the
        /// variable, parameter and precondition nodes, which keeps them apart from those of other
        /// assertions.
        /// </summary>
        private static void CreateValueAssertion(List<ValueAssertion> valueAssertions, string assertionId, XbrlDocument xbrlDoc, string fontColor, StringBuilder content)
        {
            foreach (ValueAssertion valueAssertion in valueAssertions)
            {
                // Id wins over Label. With both null, concatenation yields "valueAssertion "
                // followed by nothing.
                string id = "valueAssertion " + (valueAssertion.Id != null ? valueAssertion.Id : valueAssertion.Label);
                if (id == assertionId)
                {
                    string roleUri = valueAssertion.Role;
                    // Uses the shared static counter, so no other assertion's cluster in the file
                    // has the same name.
                    content.AppendLine("subgraph cluster_" + clusterCounter + " {");
                    content.AppendLine("\tlabel = \"" + assertionId + "\";");
                    clusterCounter++;

                    // The assertion node lists the aspect model, implicit filtering and the test
                    // expression on separate lines.
                    content.AppendLine("\t\"" + assertionId + "\" [shape=box, style = filled, fillcolor = aquamarine, label=\"ValueAssertion" +
                        "\naspectModel=" + valueAssertion.AspectModel + "  implicitFiltering=" + valueAssertion.ImplicitFiltering + "\ntest=" + valueAssertion.Test + "\"];");

                    // Group filters hang off the assertion node itself, because nodeId is the
                    // cluster's own id.
                    DrawGroupFilters(fontColor, content, valueAssertion, assertionId);

                    // A fact variable is drawn once for each variable-set arc whose To equals its
                    // Label, and the node shows that arc's Name. A variable with no such arc is
                    // not drawn.
                    foreach (FactVariable factVariable in valueAssertion.FactVariables)
                    {
                        foreach (VariableSet variableSet in valueAssertion.VariableSetArcs)
                        {
                            if (variableSet.To.Equals(factVariable.Label))
                            {
                                content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" [shape=box, style = filled, fillcolor = white, label=\" factVariable:" + variableSet.Name +
                                    "\nBindAsSequence=" + factVariable.BindAsSequence + "\nfallbackValue=" + factVariable.FallbackValue + "\"];");
                                content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + factVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");

                                // DrawFilters starts its edges at prefix + variable label. The
                                // prefix passed must therefore be the same assertionId used in the
                                // variable node id above, or the filter edges start at a new
                                // unlabeled node.
                                DrawFilters(fontColor, content, factVariable, assertionId);
                            }
                        }
                    }

                    foreach (GeneralVariable generalVariable in valueAssertion.GeneralVariables)
                    {
                        // Every run of whitespace, including newlines, becomes one space, and
                        // Split then cuts the text into 50-character pieces. For example, a
                        // 120-character select becomes lines of 50, 50 and 20. Select must not be
                        // null, since Regex.Replace rejects a null input.
                        string select = Regex.Replace(generalVariable.Select, @"\s+", " ");
                        string selectResult = "";
                        // Split yields its pieces lazily, and a newline is appended after each
                        // one, including the last.
                        foreach (string chunk in Split(select, 50))
                        {
                            selectResult = selectResult + chunk + "\n";
                        }

                        content.AppendLine("\t\"" + assertionId + generalVariable.Label + "\" [shape=box, style = filled, fillcolor = bisque, label=\"generalVariable:" + generalVariable.Label +
                                    "\nBindAsSequence=" + generalVariable.BindAsSequence + "\nselect=" + selectResult + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + generalVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");
                    }

                    // Every parameter of the assertion is drawn and labeled by its Label, with no
                    // lookup of variable-set arcs.
                    foreach (Parameter parameter in valueAssertion.Parameters)
                    {
                        content.AppendLine("\t\"" + assertionId + parameter.Label + "\" [shape=box, style = filled, fillcolor = bisque2, label=\"" + parameter.Label + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + parameter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"parameter\"];");
                    }

                    // The optional parts are a precondition (tomato), a satisfied message (deep
                    // sky blue) and an unsatisfied message (firebrick). Each is drawn only when
                    // present.
                    if (valueAssertion.Precondition != null)
                    {
                        content.AppendLine("\t\"" + assertionId + valueAssertion.Precondition.Label + "\" [shape=box, style = filled, fillcolor = tomato, label=\"Precondition=" + valueAssertion.Precondition.Test + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + valueAssertion.Precondition.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set-precondition\"];");
                    }

                    if (valueAssertion.MessageSatisfied != null)
                    {
                        // Message ids put the message label before assertionId, the reverse of the
                        // other nodes. The displayed text joins the message's Label and Content
                        // with no separator.
                        content.AppendLine("\t\"" + valueAssertion.MessageSatisfied.Label + assertionId + "\" [shape=box, style = filled, fillcolor = deepskyblue, label=\"Message Satisfied\n" + valueAssertion.MessageSatisfied.Label + valueAssertion.MessageSatisfied.Content + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + valueAssertion.MessageSatisfied.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-satisfied-message\"];");
                    }

                    if (valueAssertion.MessageUnsatisfied != null)
                    {
                        content.AppendLine("\t\"" + valueAssertion.MessageUnsatisfied.Label + assertionId + "\" [shape=box, style = filled, fillcolor = firebrick1, label=\"Message Unsatisfied\n" + valueAssertion.MessageUnsatisfied.Label + valueAssertion.MessageUnsatisfied.Content + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + valueAssertion.MessageUnsatisfied.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-unsatisfied-message\"];");
                    }

                    // Closes the assertion's cluster; the tab is only indentation.
                    content.AppendLine("\t}");
                    content.AppendLine("");
                }
            }
        }

        /// <summary>
        /// With isAssertionSet true, every assertion is drawn, each under its own prefixed Id (or
        /// Label). Otherwise, only the one whose prefixed Id (or Label) equals assertionId is drawn.
        /// </summary>
        private static void CreateExistenceAssertion(List<ExistenceAssertion> existenceAssertions, bool isAssertionSet, string assertionId, XbrlDocument xbrlDoc, string fontColor, StringBuilder content)
        {
            foreach (ExistenceAssertion existenceAssertion in existenceAssertions)
            {
                string id = "existenceAssertion " + (existenceAssertion.Id != null ? existenceAssertion.Id : existenceAssertion.Label);
                if (isAssertionSet)
                {
                    // Each assertion of a set gets its own node ids and cluster label.
                    assertionId = id;
                }
                else if (id != assertionId)
                {
                    // Skipping here leaves clusterCounter unchanged for assertions that are not
                    // drawn.
                    continue;
                }
                string roleUri = existenceAssertion.Role;
                content.AppendLine("subgraph cluster_" + clusterCounter + " {");
                content.AppendLine("\tlabel = \"" + assertionId + "\";");
                clusterCounter++;

                content.AppendLine("\t\"" + assertionId + "\" [shape=box, style = filled, fillcolor = aquamarine, label=\"ExistenceAssertion" +
                        "\naspectModel=" + existenceAssertion.AspectModel + "  implicitFiltering=" + existenceAssertion.ImplicitFiltering + "\ntest=" + existenceAssertion.Test + "\"];");

                // Group filters attach to assertionId, which in assertion-set mode is each
                // assertion's own prefixed id.
                DrawGroupFilters(fontColor, content, existenceAssertion, assertionId);

                foreach (FactVariable factVariable in existenceAssertion.FactVariables)
                {
                    foreach (VariableSet variableSet in existenceAssertion.VariableSetArcs)
                    {
                        if (variableSet.To.Equals(factVariable.Label))
                        {
                            // Variable nodes here include fallbackValue, as in the value assertion
                            // drawing.
                            content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" [shape=box, style = filled, fillcolor = white, label=\" factVariable:" + variableSet.Name +
                                "\nBindAsSequence=" + factVariable.BindAsSequence + "\nfallbackValue=" + factVariable.FallbackValue + "\"];");
                            content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + factVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");

                            DrawFilters(fontColor, content, factVariable, assertionId);
                        }
                    }
                }

                foreach (GeneralVariable generalVariable in existenceAssertion.GeneralVariables)
                {
                    // Whitespace runs collapse to single spaces. A select longer than 100
                    // characters is split once, at the middle: 150 characters become two lines of
                    // 75, while 400 become two lines of 200. Text of 100 characters or fewer stays
                    // on one line.
                    string select = Regex.Replace(generalVariable.Select, @"\s+", " ");
                    if (select.Length > 100)
                    {
                        select = select.Substring(0, select.Length / 2) + "\n" + select.Substring(select.Length / 2);
                    }

                    content.AppendLine("\t\"" + assertionId + generalVariable.Label + "\" [shape=box, style = filled, fillcolor = bisque, label=\"generalVariable:" + generalVariable.Label + "\nBindAsSequence=" + generalVariable.BindAsSequence + "\nselect=" + select + "\"];");
                    content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + generalVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");
                }

                foreach (Parameter parameter in existenceAssertion.Parameters)
                {
                    content.AppendLine("\t\"" + assertionId + parameter.Label + "\" [shape=box, style = filled, fillcolor = bisque2, label=\"" + parameter.Label + "\"];");
                    content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + parameter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"parameter\"];");
                }

                if (existenceAssertion.Precondition != null)
                {
                    content.AppendLine("\t\"" + assertionId + existenceAssertion.Precondition.Label + "\" [shape=box, style = filled, fillcolor = tomato, label=\"Precondition=" + existenceAssertion.Precondition.Test + "\"];");
                    content.AppendLine("\t\"" + assertionId + "\" -> \"" + assertionId + existenceAssertion.Precondition.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set-precondition\"];");
                }

                if (existenceAssertion.MessageSatisfied != null)
                {
                    content.AppendLine("\t\"" + existenceAssertion.MessageSatisfied.Label + assertionId + "\" [shape=box, style = filled, fillcolor = deepskyblue, label=\"Message Satisfied\n" + existenceAssertion.MessageSatisfied.Label + existenceAssertion.MessageSatisfied.Content + "\"];");
                    content.AppendLine("\t\"" + assertionId + "\" -> \"" + existenceAssertion.MessageSatisfied.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-satisfied-message\"];");
                }

                if (existenceAssertion.MessageUnsatisfied != null)
                {
                    content.AppendLine("\t\"" + existenceAssertion.MessageUnsatisfied.Label + assertionId + "\" [shape=box, style = filled, fillcolor = firebrick1, label=\"Message Unsatisfied\n" + existenceAssertion.MessageUnsatisfied.Label + existenceAssertion.MessageUnsatisfied.Content + "\"];");
                    content.AppendLine("\t\"" + assertionId + "\" -> \"" + existenceAssertion.MessageUnsatisfied.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-unsatisfied-message\"];");
                }

                content.AppendLine("\t}");
                content.AppendLine("");
            }
        }

        /// <summary>
        /// Draws the matching consistency assertion with its acceptance radii and strict flag. It
        /// then draws each of its formulas as a plum box with that formula's group filters,
        /// variables, parameters and precondition, followed by the assertion's messages. Formula
        /// nodes are keyed by formula label + assertionId, so a formula shared by two assertions
        /// would be drawn under each one separately.
        /// </summary>
        private static void CreateConsistencyAssertion(List<ConsistencyAssertion> consistencyAssertions, string assertionId, XbrlDocument xbrlDoc, string fontColor, StringBuilder content)
        {
            foreach (ConsistencyAssertion consistencyAssertion in consistencyAssertions)
            {
                // The same selection as for value assertions: the consistency assertion whose
                // prefixed Id, or Label, equals the tree id.
                string id = "consistencyAssertion " + (consistencyAssertion.Id != null ? consistencyAssertion.Id : consistencyAssertion.Label);
                if (id == assertionId)
                {
                    string roleUri = consistencyAssertion.Role;
                    content.AppendLine("subgraph cluster_" + clusterCounter + " {");
                    content.AppendLine("\tlabel = \"" + assertionId + "\";");
                    clusterCounter++;
                    content.AppendLine("\t\"" + assertionId + "\" [shape=box, style = filled, fillcolor = aquamarine, label=\"ConsistencyAssertion: " + assertionId + "\n" +
                        "proportionalAcceptanceRadius=" + consistencyAssertion.ProportionalAcceptanceRadius +
                        "\nabsoluteAcceptanceRadius=" + consistencyAssertion.AbsoluteAcceptanceRadius +
                        "\nstrict=" + consistencyAssertion.Strict + "\"];");
                    // Each attached formula is drawn inside this assertion's cluster, with an edge
                    // from the assertion node.
                    foreach (FormulaXBRL formulaBase in consistencyAssertion.FormulasXbrl)
                    {
                        content.AppendLine("\t\"" + formulaBase.Label + assertionId + "\" [shape=box, style = filled, fillcolor = plum, label=\"Formula: " + formulaBase.Label +
                            "\naspectModel=" + formulaBase.AspectModel + "  implicitFiltering=" + formulaBase.ImplicitFiltering +
                            "\n  value=" + formulaBase.Value + "  source=" + formulaBase.Source + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + formulaBase.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"consistency-assertion-formula\"];");
                        // Group filter edges start at this assertion's formula node, because
                        // nodeId is formula label + assertionId.
                        DrawGroupFilters(fontColor, content, formulaBase, formulaBase.Label + assertionId);

                        // Here the variable node id is formula label + variable label, without
                        // assertionId. DrawFilters gets the formula label as its prefix, so its
                        // edges start at that same node.
                        foreach (FactVariable factVariable in formulaBase.FactVariables)
                        {
                            foreach (VariableSet variableSet in formulaBase.VariableSetArcs)
                            {
                                if (variableSet.To.Equals(factVariable.Label))
                                {
                                    content.AppendLine("\t\"" + formulaBase.Label + factVariable.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"factVariable:" + variableSet.Name +
                                        "\nBindAsSequence=" + factVariable.BindAsSequence + "\"];");
                                    content.AppendLine("\t\"" + formulaBase.Label + assertionId + "\" -> \"" + formulaBase.Label + factVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");

                                    DrawFilters(fontColor, content, factVariable, formulaBase.Label);
                                }
                            }
                        }

                        foreach (GeneralVariable generalVariable in formulaBase.GeneralVariables)
                        {
                            string select = Regex.Replace(generalVariable.Select, @"\s+", " ");
                            if (select.Length > 100)
                            {
                                select = select.Substring(0, select.Length / 2) + "\n" + select.Substring(select.Length / 2);
                            }
                            content.AppendLine("\t\"" + formulaBase.Label + generalVariable.Label + "\" [shape=box, style = filled, fillcolor = bisque, label=\"generalVariable:" + generalVariable.Label +
                                   "\nBindAsSequence=" + generalVariable.BindAsSequence + "\nselect=" + select + "\"];");
                            // Edges into variables, parameters and the precondition all start at
                            // formula label + assertionId, the plum formula node.
                            content.AppendLine("\t\"" + formulaBase.Label + assertionId + "\" -> \"" + formulaBase.Label + generalVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");
                        }

                        foreach (Parameter parameter in formulaBase.Parameters)
                        {
                            content.AppendLine("\t\"" + formulaBase.Label + parameter.Label + "\" [shape=box, style = filled, fillcolor = bisque2, label=\"" + parameter.Label + "\"];");
                            content.AppendLine("\t\"" + formulaBase.Label + assertionId + "\" -> \"" + formulaBase.Label + parameter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"parameter\"];");
                        }

                        if (formulaBase.Precondition != null)
                        {
                            content.AppendLine("\t\"" + formulaBase.Label + formulaBase.Precondition.Label + "\" [shape=box, style = filled, fillcolor = tomato, label=\"Precondition=" + formulaBase.Precondition.Test + "\"];");
                            content.AppendLine("\t\"" + formulaBase.Label + assertionId + "\" -> \"" + formulaBase.Label + formulaBase.Precondition.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set-precondition\"];");
                        }
                    }


                    // Messages belong to the assertion, so they are drawn once, after all of its
                    // formulas, and hang off the assertion node.
                    if (consistencyAssertion.MessageSatisfied != null)
                    {
                        content.AppendLine("\t\"" + consistencyAssertion.MessageSatisfied.Label + assertionId + "\" [shape=box, style = filled, fillcolor = deepskyblue, label=\"Message Satisfied\n" + consistencyAssertion.MessageSatisfied.Label + consistencyAssertion.MessageSatisfied.Content + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + consistencyAssertion.MessageSatisfied.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-satisfied-message\"];");
                    }

                    if (consistencyAssertion.MessageUnsatisfied != null)
                    {
                        content.AppendLine("\t\"" + consistencyAssertion.MessageUnsatisfied.Label + assertionId + "\" [shape=box, style = filled, fillcolor = firebrick1, label=\"Message Unsatisfied\n" + consistencyAssertion.MessageUnsatisfied.Label + consistencyAssertion.MessageUnsatisfied.Content + "\"];");
                        content.AppendLine("\t\"" + assertionId + "\" -> \"" + consistencyAssertion.MessageUnsatisfied.Label + assertionId + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"assertion-unsatisfied-message\"];");
                    }

                    content.AppendLine("\t}");
                    content.AppendLine("");
                }
            }
        }

        /// <summary>
        /// Draws every formula of the DTS, outside clusters and without a selection. Each is a plum
        /// box keyed by its Label, with its group filters, fact and general variables, bound
        /// parameters and precondition. Two formulas with the same Label collapse into one node.
        /// </summary>
        private static void CreateFormula(XbrlDocument xbrlDoc, string fontColor, StringBuilder content)
        {
            foreach (FormulaXBRL formulaXBRL in xbrlDoc.Dts.DtsFormula.Formulas)
            {
                content.AppendLine("\t\"" + formulaXBRL.Label + "\" [shape=box, style = filled, fillcolor = plum, label=\"Formula: " + formulaXBRL.Label +
                    "\naspectModel=" + formulaXBRL.AspectModel + "  implicitFiltering=" + formulaXBRL.ImplicitFiltering +
                    "\n  value=" + formulaXBRL.Value + "  source=" + formulaXBRL.Source + "\"];");
                // nodeId is the formula label, the same id as the plum box above.
                DrawGroupFilters(fontColor, content, formulaXBRL, formulaXBRL.Label);
                foreach (FactVariable factVariable in formulaXBRL.FactVariables)
                {
                    // Variables are bound through VariableSetArcs, and the matching arc's Name
                    // labels the variable node.
                    foreach (VariableSet formulaResource in formulaXBRL.VariableSetArcs)
                    {
                        if (formulaResource.To.Equals(factVariable.Label))
                        {
                            content.AppendLine("\t\"" + formulaXBRL.Label + factVariable.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"factVariable:" + formulaResource.Name +
                                "\nBindAsSequence=" + factVariable.BindAsSequence + "\"];");
                            content.AppendLine("\t\"" + formulaXBRL.Label + "\" -> \"" + formulaXBRL.Label + factVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");

                            DrawFilters(fontColor, content, factVariable, formulaXBRL.Label);
                        }
                    }
                }

                foreach (GeneralVariable generalVariable in formulaXBRL.GeneralVariables)
                {
                    string select = Regex.Replace(generalVariable.Select, @"\s+", " ");
                    if (select.Length > 100)
                    {
                        select = select.Substring(0, select.Length / 2) + "\n" + select.Substring(select.Length / 2);
                    }
                    content.AppendLine("\t\"" + formulaXBRL.Label + generalVariable.Label + "\" [shape=box, style = filled, fillcolor = bisque, label=\"generalVariable:" + generalVariable.Label + "\nBindAsSequence=" + generalVariable.BindAsSequence + "\nselect=" + select + "\"];");
                    content.AppendLine("\t\"" + formulaXBRL.Label + "\" -> \"" + formulaXBRL.Label + generalVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set\"];");
                }

                // Unlike in the assertion drawings, a parameter appears only when a variable-set
                // arc points to its Label, and its node shows that arc's Name.
                foreach (Parameter parameter in formulaXBRL.Parameters)
                {
                    foreach (VariableSet varialbleSetArc in formulaXBRL.VariableSetArcs)
                    {
                        if (varialbleSetArc.To.Equals(parameter.Label))
                        {
                            content.AppendLine("\t\"" + formulaXBRL.Label + parameter.Label + "\" [shape=box, style = filled, fillcolor = bisque2, label=\"" + varialbleSetArc.Name + "\"];");
                            content.AppendLine("\t\"" + formulaXBRL.Label + "\" -> \"" + formulaXBRL.Label + parameter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"parameter\"];");
                        }
                    }
                }

                if (formulaXBRL.Precondition != null)
                {
                    content.AppendLine("\t\"" + formulaXBRL.Label + formulaXBRL.Precondition.Label + "\" [shape=box, style = filled, fillcolor = tomato, label=\"Precondition=" + formulaXBRL.Precondition.Test + "\"];");
                    content.AppendLine("\t\"" + formulaXBRL.Label + "\" -> \"" + formulaXBRL.Label + formulaXBRL.Precondition.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-set-precondition\"];");
                }
            }
        }

		/// <summary>
		/// Draws group filters attached directly to a variable set, with edges from nodeId, the
		/// set's own node. Node ids are the resource name plus the set's label, so two group
		/// filters of the same kind on one set merge into one node.
		/// </summary>
		private static void DrawGroupFilters(string fontColor, StringBuilder content, VariableSet formula, string nodeId)
		{
			foreach (Filter filter in formula.GroupFilters)
			{
				// A filter named general must be a GeneralFilter, because the as cast gives null
				// for any other type and reading Test would then throw.
				if (filter.ResourceName.Equals("general"))
				{
					GeneralFilter generalFilter = filter as GeneralFilter;

					content.AppendLine("\t\"" + filter.ResourceName + formula.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\ntest="+ generalFilter.Test + "\"];");
					content.AppendLine("\t\"" + nodeId + "\" -> \"" + filter.ResourceName + formula.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
						"\ncomplement=" + filter.Complement + "\"];");
				}
				else
				{
					// Other group filter kinds show only their resource name. Both branches label
					// the edge with the complement flag.
					content.AppendLine("\t\"" + filter.ResourceName + formula.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\"];");
					content.AppendLine("\t\"" + nodeId + "\" -> \"" + filter.ResourceName + formula.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
						"\ncomplement=" + filter.Complement + "\"];");
				}
			}
		}
		


        /// <summary>
        /// Dispatches on ResourceName to draw each filter of one fact variable, with every edge
        /// starting at assertionId + variable label, the id the caller gave the variable node. Each
        /// branch casts with as to the class that matches the name, so a filter whose type
        /// disagrees with its name yields null and throws on the first property read. Ids without
        /// the assertionId prefix merge across assertions drawn into the same file.
        /// </summary>
        private static void DrawFilters(string fontColor, StringBuilder content, FactVariable factVariable, string assertionId)
        {
            foreach (Filter filter in factVariable.Filters)
            {
                // Each listed concept name gets a node keyed by assertionId + name, so two
                // variables of one assertion that filter on the same concept point at one shared
                // node.
                if (filter.ResourceName.Equals("conceptName"))
                {
                    // The assertion prefix in this id keeps one assertion's concept-name filters
                    // apart from another's.
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nlabel:" + filter.Label + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + assertionId + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                    var conceptNameFilter = filter as ConceptNameFilter;
                    foreach (string conceptFilterValue in conceptNameFilter.ConceptNameValues)
                    {
                        content.AppendLine("\t\"" + assertionId + conceptFilterValue + "\" [shape=box, style = filled, fillcolor = white, label=\"" + conceptFilterValue + "\"];");
                        content.AppendLine("\t\"" + assertionId + factVariable.Label + filter.ResourceName + filter.Label + "\" -> \"" + assertionId + conceptFilterValue + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"concepName\"];");
                    }
                }
                else if (filter.ResourceName.Equals("explicitDimension"))
                {
                    // The explicit-dimension node id is filter label + variable label + dimension,
                    // with no assertionId. The same combination under two assertions in one
                    // drawing is therefore one node.
                    var explicitDimensionFilter = filter as ExplicitDimensionFilter;
                    string dimension = explicitDimensionFilter.Dimension;
                    content.AppendLine("\t\"" + filter.Label + factVariable.Label + dimension + "\" [shape=box, style = filled, fillcolor = white, label=\"" + filter.ResourceName + "\nFilter:" + filter.Label + "\n" + dimension + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + filter.Label + factVariable.Label + dimension +
                        "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");

                    // Each member may give a QName, a QName expression and a variable, and each
                    // nonempty form adds its own Member node. A single member can therefore
                    // produce up to three nodes.
                    foreach (MemberModel member in explicitDimensionFilter.MembersModel)
                    {
                        string text = "";
                        // text stays empty unless linkrole, arcrole and axis are all non-null; for
                        // example, a linkrole with no axis adds no extra lines.
                        if (member.Linkrole != null && member.Arcrole != null && member.Axis != null)
                        {
                            text = "Linkrole=" + member.Linkrole + "\nArcrole=" + member.Arcrole + "\nAxis=" + member.Axis;
                        }
                        if (!String.IsNullOrEmpty(member.QName))
                        {
                            content.AppendLine("\t\"" + member.QName + filter.Label + dimension + "\" [shape=box, style = filled, fillcolor = white, label=\"" + "Member\n" + member.QName + "\n" + text + "\"];");
                            content.AppendLine("\t\"" + filter.Label + factVariable.Label + dimension + "\" -> \"" + member.QName + filter.Label + dimension + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"Member\"];");
                        }
                        if (!String.IsNullOrEmpty(member.QnameExpression))
                        {
                            content.AppendLine("\t\"" + member.QnameExpression + filter.Label + dimension + "\" [shape=box, style = filled, fillcolor = white, label=\"Member\nexpression=" + member.QnameExpression + "\n" + text + "\"];");
                            content.AppendLine("\t\"" + filter.Label + factVariable.Label + dimension + "\" -> \"" + member.QnameExpression + filter.Label + dimension + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"Member\"];");
                        }
                        if (!String.IsNullOrEmpty(member.Variable))
                        {
                            content.AppendLine("\t\"" + member.Variable + filter.Label + dimension + "\" [shape=box, style = filled, fillcolor = white, label=\"" + "Member\nvariable=" + member.Variable + "\n" + text + "\"];");
                            content.AppendLine("\t\"" + filter.Label + factVariable.Label + dimension + "\" -> \"" + member.Variable + filter.Label + dimension + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"Member\"];");
                        }
                    }
                }
                else if (filter.ResourceName.Equals("typedDimension"))
                {
                    // The typed-dimension node id is resource name + variable + dimension. A null
                    // Test leaves the test line empty; otherwise the test is cut into 50-character
                    // lines, e.g. 70 characters give 50 and 20.
                    var typedDimensionFilter = filter as TypedDimensionFilter;
                    string dimension = typedDimensionFilter.Dimension;
                    string test = "";
                    if (typedDimensionFilter.Test != null)
                    {
                        foreach (string chunk in Split(typedDimensionFilter.Test, 50))
                        {
                            test = test + chunk + "\n";
                        }
                    }
                    content.AppendLine("\t\"" + filter.ResourceName + factVariable.Label + dimension + "\" [shape=box, style = filled, fillcolor = white, label=\"" + filter.ResourceName + "\ndimension=" + dimension + "\ntest=" + test + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + filter.ResourceName + factVariable.Label + dimension +
                        "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else if (filter.ResourceName.Equals("andFilter"))
                {
                    // The boolean filter's node id is resource name + variable label, so two
                    // andFilter filters on one variable become one node. DrawSubFilters receives
                    // the variable label to rebuild this id for its edges.
                    content.AppendLine("\t\"" + filter.ResourceName + factVariable.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + filter.ResourceName + factVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                    DrawSubFilters(fontColor, content, factVariable.Label, filter as BooleanFilter);
                }
                else if (filter.ResourceName.Equals("orFilter"))
                {
                    // The same as the andFilter branch, with orFilter in the id.
                    content.AppendLine("\t\"" + filter.ResourceName + factVariable.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + filter.ResourceName + factVariable.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                    DrawSubFilters(fontColor, content, factVariable.Label, filter as BooleanFilter);
                }
                else if (filter.ResourceName.Equals("general"))
                {
                    var generalFilter = filter as GeneralFilter;
                    string test = "";
                    if (generalFilter.Test != null)
                    {
                        foreach (string chunk in Split(generalFilter.Test, 50))
                        {
                            test = test + chunk + "\n";
                        }
                    }
                    // The general filter's id has no assertion prefix, so the same variable and
                    // filter labels under two drawn assertions share one node.
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\ntest=" + test + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else if (filter.ResourceName.StartsWith("match"))
                {
                    // StartsWith sends every resource name beginning with match to this branch, so
                    // all such filters must be MatchFilter instances. Their node id ends with the
                    // matched variable instead of the filter label.
                    var matchFilter = filter as MatchFilter;
                    content.AppendLine("\t\"" + filter.ResourceName + factVariable.Label + matchFilter.Variable + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nvariable=" + matchFilter.Variable + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + filter.ResourceName + factVariable.Label + matchFilter.Variable +
                        "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else if (filter.ResourceName.Equals("relativeFilter"))
                {
                    // Keyed by the related variable, like the match branch.
                    var relativeFilter = filter as RelativeFilter;
                    content.AppendLine("\t\"" + filter.ResourceName + factVariable.Label + relativeFilter.Variable + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nvariable=" + relativeFilter.Variable + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + filter.ResourceName + factVariable.Label + relativeFilter.Variable +
                        "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else if (filter.ResourceName.Equals("aspectCover"))
                {
                    // Every listed aspect gets a node keyed by aspect + filter label. Dimension
                    // and ExcludeDimension get extra nodes when they are non-null, and all of
                    // these hang off the aspect-cover node.
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nlabel:" + filter.Label + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                    var aspectCoverFilter = filter as AspectCoverFilter;
                    foreach (string aspect in aspectCoverFilter.Aspects)
                    {
                        content.AppendLine("\t\"" + aspect + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Aspect:\n" + aspect + "\"];");
                        content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" -> \"" + aspect + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"aspect cover\"];");
                    }
                    if (aspectCoverFilter.Dimension != null)
                    {
                        content.AppendLine("\t\"" + aspectCoverFilter.Dimension + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Aspect:\n" + aspectCoverFilter.Dimension + "\"];");
                        content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" -> \"" + aspectCoverFilter.Dimension + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"aspect cover\"];");
                    }
                    if (aspectCoverFilter.ExcludeDimension != null)
                    {
                        content.AppendLine("\t\"" + aspectCoverFilter.ExcludeDimension + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Aspect:\n" + aspectCoverFilter.ExcludeDimension + "\"];");
                        content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" -> \"" + aspectCoverFilter.ExcludeDimension + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"aspect cover\"];");
                    }
                }
                else if (filter.ResourceName.Equals("conceptRelation"))
                {
                    // Shows the source, linkrole, arcrole, axis and generations on separate lines.
                    var conceptRelationFilter = filter as ConceptRelationFilter;
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nsource=" + conceptRelationFilter.Source + "\nlinkrole=" + conceptRelationFilter.Linkrole + "\narcrole=" + conceptRelationFilter.Arcrole + "\naxis=" + conceptRelationFilter.Axis + "\ngenerations=" + conceptRelationFilter.Generations + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else if (filter.ResourceName.Equals("conceptDataType"))
                {
                    var conceptDataTypeFilter = filter as ConceptDataTypeFilter;
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nDataType=" + conceptDataTypeFilter.QName + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else if (filter.ResourceName.Equals("parentFilter"))
                {
                    // Adds a node for the Parent value, keyed by resource name + filter label +
                    // parent, with an edge labeled parent.
                    var parentFilter = filter as ParentFilter;
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nlabel:" + filter.Label + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                       "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");

                    content.AppendLine("\t\"" + filter.ResourceName + filter.Label + parentFilter.Parent + "\" [shape=box, style = filled, fillcolor = white, label=\"" + parentFilter.Parent + "\"];");
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" -> \"" + filter.ResourceName + filter.Label + parentFilter.Parent +
                        "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"parent\"];");
                }
                else if (filter.ResourceName.Equals("instantDuration"))
                {
                    // Shows the boundary and the variable the filter refers to.
                    var instantDurationFilter = filter as InstantDurationFilter;
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nlabel:" + filter.Label + "\nboundary=" + instantDurationFilter.Boundary + "\nvariable=" + instantDurationFilter.Variable + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
                else
                {
                    // Any other resource name falls back to a box showing its name and label, so
                    // other filter kinds still appear, without their specific properties.
                    content.AppendLine("\t\"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + filter.ResourceName + "\nlabel:" + filter.Label + "\"];");
                    content.AppendLine("\t\"" + assertionId + factVariable.Label + "\" -> \"" + factVariable.Label + filter.ResourceName + filter.Label + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + filter.Complement + "\ncover=" + filter.Cover + "\"];");
                }
            }
        }

        /// <summary>
        /// Draws the children of a boolean filter. Its edges start at booleanFilter.ResourceName +
        /// label, which on the first level is the node DrawFilters declared. Child ids are child
        /// name + parent name, and nested boolean filters recurse with the parent's name as label
        /// so the ids line up. Example: an orFilter inside an andFilter gets the id
        /// orFilterandFilter, and the recursive call starts its edges at "orFilter" + "andFilter",
        /// that same node.
        /// </summary>
        private static void DrawSubFilters(string fontColor, StringBuilder content, string label, BooleanFilter booleanFilter)
        {
            foreach (Filter subFilter in booleanFilter.SubFilters)
            {
                if (subFilter.ResourceName.Equals("conceptName"))
                {
                    // Concept-name children become nodes keyed by the bare concept name, with no
                    // prefix. Every boolean filter in the file that names that concept points at
                    // one shared node, and the concept-name filter itself gets no node.
                    var conceptNameFilter = subFilter as ConceptNameFilter;
                    foreach (string conceptFilterValue in conceptNameFilter.ConceptNameValues)
                    {
                        content.AppendLine("\t\"" + conceptFilterValue + "\" [shape=box, style = filled, fillcolor = white, label=\"" + conceptFilterValue + "\"];");
                        content.AppendLine("\t\"" + booleanFilter.ResourceName + label + "\" -> \"" + conceptFilterValue + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"concepName\"];");
                    }
                }
                else if (subFilter.ResourceName.Equals("andFilter"))
                {
                    // The ids ignore filter labels, so two andFilter children of one boolean
                    // filter share a node.
                    content.AppendLine("\t\"" + subFilter.ResourceName + booleanFilter.ResourceName + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + subFilter.ResourceName + "\"];");
                    content.AppendLine("\t\"" + booleanFilter.ResourceName + label + "\" -> \"" + subFilter.ResourceName + booleanFilter.ResourceName + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + booleanFilter.Complement + "\ncover=" + booleanFilter.Cover + "\"];");
                    DrawSubFilters(fontColor, content, booleanFilter.ResourceName, subFilter as BooleanFilter);
                }
                else if (subFilter.ResourceName.Equals("orFilter"))
                {
                    content.AppendLine("\t\"" + subFilter.ResourceName + booleanFilter.ResourceName + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + subFilter.ResourceName + "\"];");
                    content.AppendLine("\t\"" + booleanFilter.ResourceName + label + "\" -> \"" + subFilter.ResourceName + booleanFilter.ResourceName + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + booleanFilter.Complement + "\ncover=" + booleanFilter.Cover + "\"];");
                    DrawSubFilters(fontColor, content, booleanFilter.ResourceName, subFilter as BooleanFilter);
                }
                else
                {
                    // Other sub-filters appear only by their resource name.
                    content.AppendLine("\t\"" + subFilter.ResourceName + booleanFilter.ResourceName + "\" [shape=box, style = filled, fillcolor = white, label=\"Filter\n" + subFilter.ResourceName + "\"];");
                    content.AppendLine("\t\"" + booleanFilter.ResourceName + label + "\" -> \"" + subFilter.ResourceName + booleanFilter.ResourceName + "\" [fontsize=8 fontcolor = " + fontColor + " fontname=Verdana,label=\"variable-filter" +
                        "\ncomplement=" + booleanFilter.Complement + "\ncover=" + booleanFilter.Cover + "\"];");
                }
            }
        }

        /// <summary>
        /// Lazily yields consecutive pieces of chunkSize characters, the last one shorter; for
        /// example, "abcdefg" with 3 gives abc, def and g. An empty string yields nothing. Because
        /// this is an iterator, a null str throws only once enumeration starts.
        /// </summary>
        private static IEnumerable<string> Split(string str, int chunkSize)
        {
            // i steps by chunkSize, and Math.Min trims the last piece to what remains. chunkSize
            // must be positive, since 0 would never advance i.
            for (int i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, Math.Min(chunkSize, str.Length - i));
        }

        /// <summary>
        /// Draws the DTS as a reference graph in one cluster and writes it to DTSGraph.dot. The
        /// graph holds the entry document, the schemas it references, their imports followed
        /// recursively, and the linkbases tied to each. strict makes Graphviz merge repeated edges
        /// between the same pair of nodes, which the helpers emit freely. Nodes are keyed by file
        /// name only, so equal file names from different folders become one node.
        /// </summary>
        public static void CreateDTSDotFile(XbrlDocument xbrlDocument)
        {
            xbrlDoc = xbrlDocument;
            StringBuilder content = new StringBuilder();
            content.AppendLine("strict digraph DTSGraph {");
            content.AppendLine("graph [fontsize=10 fontname=\"Verdana\" ];");
            content.AppendLine("node [shape=record fontsize=10 fontname=\"Verdana\"];");
            content.AppendLine("edge[color = blue];");

            // Every node sits in cluster_1, which the "\t}" near the end closes.
            content.AppendLine("subgraph cluster_1 {");
            content.AppendLine("\tlabel = \"Discoverable Taxonomy Set (DTS)\";");

            foreach (TaxonomySchema schema in xbrlDoc.Dts.TaxonomySchemas)
            {
                // DocType decides how the root is tied in: an instance draws schemaRef edges to
                // its schemas and their linkbases, a schema draws its own linkbases, and anything
                // else draws imports edges.
                if (xbrlDoc.DocType == "xbrl")
                {
                    // Only schemas whose ParentDocument is the instance are drawn here. Each gets
                    // its imports and linkbaseRef edges to the linkbases whose Schema is that
                    // schema's XmlSchema.
                    if (schema.ParentDocument != null && schema.ParentDocument == xbrlDoc)
                    {
                        content.AppendLine("\t\"" + xbrlDoc.FileName + "\" [shape=ellipse, style = filled, fillcolor = aquamarine, label=\"" + xbrlDoc.FileName + "\"];");
                        content.AppendLine("\t\"" + schema.FileName + "\" [shape=box, style = filled, fillcolor = white, label=\"" + schema.FileName + "\"];");
                        content.AppendLine("\t\"" + xbrlDoc.FileName + "\" -> \"" + schema.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"schemaRef\"];");

                        AddExternalSchema(content, schema.XmlSchema, schema.FileName);

                        foreach (LinkbaseDocument linkbaseDocument in xbrlDoc.Dts.LinkbaseDocuments)
                        {
                            if (linkbaseDocument.Schema != null && linkbaseDocument.Schema == schema.XmlSchema)
                            {
                                content.AppendLine("\t\"" + schema.FileName + "\" [shape=box, style = filled, fillcolor = white, label=\"" + schema.FileName + "\"];");
                                content.AppendLine("\t\"" + linkbaseDocument.FileName + "\" [shape = hexagon, style = filled, fillcolor = forestgreen, label=\"" + linkbaseDocument.FileName + "\"];");
                                content.AppendLine("\t\"" + schema.FileName + "\" -> \"" + linkbaseDocument.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"linkbaseRef\"];");

                                AddSchemaFromLinkbase(content, linkbaseDocument, linkbaseDocument.FileName);
                            }
                        }
                    }
                }
                else if (xbrlDoc.DocType == "schema")
                {
                    // For a schema entry point, the schemaRef edge is drawn only for schemas
                    // parented by the document, but imports are followed for every schema of the
                    // DTS.
                    if (schema.ParentDocument == xbrlDoc)
                    {
                        content.AppendLine("\t\"" + xbrlDoc.FileName + "\" [shape=ellipse, style = filled, fillcolor = aquamarine, label=\"" + xbrlDoc.FileName + "\"];");
                        content.AppendLine("\t\"" + schema.FileName + "\" [shape=box, style = filled, fillcolor = white, label=\"" + schema.FileName + "\"];");
                        content.AppendLine("\t\"" + xbrlDoc.FileName + "\" -> \"" + schema.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"schemaRef\"];");
                    }

                    AddExternalSchema(content, schema.XmlSchema, schema.FileName);

                    foreach (LinkbaseDocument linkbaseDocument in xbrlDoc.Dts.LinkbaseDocuments)
                    {
                        // The document must be a TaxonomySchema here, because the as cast gives
                        // null otherwise and reading XmlSchema would then throw. This loop runs
                        // once per DTS schema and repeats the same edges, which strict merges.
                        if (linkbaseDocument.Schema != null && linkbaseDocument.Schema == (xbrlDoc as TaxonomySchema).XmlSchema)
                        {
                            content.AppendLine("\t\"" + xbrlDoc.FileName + "\" [shape=ellipse, style = filled, fillcolor = aquamarine, label=\"" + xbrlDoc.FileName + "\"];");
                            content.AppendLine("\t\"" + linkbaseDocument.FileName + "\" [shape = hexagon, style = filled, fillcolor = forestgreen, label=\"" + linkbaseDocument.FileName + "\"];");
                            content.AppendLine("\t\"" + xbrlDoc.FileName + "\" -> \"" + linkbaseDocument.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"linkbaseRef\"];");

                            AddSchemaFromLinkbase(content, linkbaseDocument, linkbaseDocument.FileName);
                        }
                    }
                }
                else
                {
                    // For other document types, the first-level imports of every schema are drawn
                    // as coming from the document's own file name.
                    if (schema.ParentDocument == xbrlDoc)
                    {
                        content.AppendLine("\t\"" + xbrlDoc.FileName + "\" [shape=ellipse, style = filled, fillcolor = aquamarine, label=\"" + xbrlDoc.FileName + "\"];");
                        content.AppendLine("\t\"" + schema.FileName + "\" [shape=box, style = filled, fillcolor = white, label=\"" + schema.FileName + "\"];");
                        content.AppendLine("\t\"" + xbrlDoc.FileName + "\" -> \"" + schema.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"];");
                    }
                    AddExternalSchema(content, schema.XmlSchema, xbrlDoc.FileName);
                }
            }

            // Linkbases referenced directly by the document are added after the schema walk.
            AddLinkbaseNode(content);

            content.AppendLine("\t}");
            content.AppendLine("}");
            // Written to the same Tapioca folder; unlike the other drawings, no path is handed
            // back to the caller.
            File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Tapioca\DTSGraph.dot", content.ToString());
        }

        /// <summary>
        /// For each DTS linkbase whose Instance is the current document, draws a green hexagon, a
        /// linkbaseRef edge from the document, and the linkbase's schema imports.
        /// </summary>
        private static void AddLinkbaseNode(StringBuilder content)
        {
            foreach (LinkbaseDocument linkbaseDocument in xbrlDoc.Dts.LinkbaseDocuments)
            {
                // The null test keeps linkbases that have no instance out of this pass.
                if (linkbaseDocument.Instance != null && linkbaseDocument.Instance == xbrlDoc)
                {
                    content.AppendLine("\t\"" + linkbaseDocument.FileName + "\" [shape = hexagon, style = filled, fillcolor = forestgreen, label=\"" + linkbaseDocument.FileName + "\"];");
                    content.AppendLine("\t\"" + xbrlDoc.FileName + "\" -> \"" + linkbaseDocument.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"linkbaseRef\"];");

                    AddSchemaFromLinkbase(content, linkbaseDocument, linkbaseDocument.FileName);
                }
            }
        }

        /// <summary>
        /// Follows the import entries of currentSchema recursively. It draws an imports edge from
        /// schemaName to each imported schema's file name, plus linkbaseRef edges for the linkbases
        /// whose Schema is that imported schema. Each import must carry a resolved Schema, since
        /// SourceUri is read from it.
        /// </summary>
        private static void AddExternalSchema(StringBuilder content, XmlSchema currentSchema, string schemaName)
        {
            foreach (XmlSchemaObject item in currentSchema.Includes)
            {
                XmlSchema xmlSchema = null;
                // XmlSchema.Includes also holds include and redefine entries, and this test skips
                // them, so only imports are drawn.
                if (item is XmlSchemaImport)
                {
                    xmlSchema = ((XmlSchemaImport)item).Schema;
                    // Node names keep only the file part of SourceUri, so a schema's folder never
                    // appears in the graph.
                    string name = Path.GetFileName(xmlSchema.SourceUri);
                    content.AppendLine("\t\"" + name + "\" [shape=box, style = filled, fillcolor = white, label=\"" + name + "\"];");
                    content.AppendLine("\t\"" + schemaName + "\" -> \"" + name + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"];");

                    // The recursion descends with the imported file name as the new source, so
                    // nested imports chain from that node.
                    AddExternalSchema(content, xmlSchema, name);

                    foreach (LinkbaseDocument linkbaseDocument in xbrlDoc.Dts.LinkbaseDocuments)
                    {
                        if (linkbaseDocument.Schema != null && linkbaseDocument.Schema == xmlSchema)
                        {
                            content.AppendLine("\t\"" + linkbaseDocument.FileName + "\" [shape = hexagon, style = filled, fillcolor = forestgreen, label=\"" + linkbaseDocument.FileName + "\"];");
                            content.AppendLine("\t\"" + schemaName + "\" -> \"" + linkbaseDocument.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"linkbaseRef\"];");

                            AddSchemaFromLinkbase(content, linkbaseDocument, linkbaseDocument.FileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a linkbase node, writes the fixed XBRL linkbase schema edge and that schema's two
        /// fixed imports. It then adds every DTS schema parented by this linkbase, plus the XBRL
        /// linkbase schema itself whenever it is present, following each one's imports. The fixed
        /// edges are written on every call, and the strict graph keeps a single copy.
        /// </summary>
        private static void AddSchemaFromLinkbase(StringBuilder content, LinkbaseDocument currentLinkbase, string linkbaseName)
        {
            content.AppendLine("\t\"" + linkbaseName + "\" -> \"xbrl-linkbase-2003-12-31.xsd\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"];");
            content.AppendLine("\t\"xbrl-linkbase-2003-12-31.xsd\" -> \"xl-2003-12-31.xsd\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"];");
            content.AppendLine("\t\"xbrl-linkbase-2003-12-31.xsd\" -> \"xlink-2003-12-31.xsd\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"];");
            foreach (TaxonomySchema schema in xbrlDoc.Dts.TaxonomySchemas)
            {
                // A schema matches when this linkbase is its parent, or when its file name is the
                // XBRL linkbase schema's, which is then added under every linkbase.
                if ((schema.ParentDocument != null && schema.ParentDocument == currentLinkbase) || schema.FileName.Equals("xbrl-linkbase-2003-12-31.xsd"))
                {
                    content.AppendLine("\t\"" + schema.FileName + "\" [shape=box, style = filled, fillcolor = white, label=\"" + schema.FileName + "\"];");
                    content.AppendLine("\t\"" + linkbaseName + "\" -> \"" + schema.FileName + "\" [fontsize=8 fontcolor = grey55 fontname=Verdana,label=\"imports\"];");

                    AddExternalSchema(content, schema.XmlSchema, schema.FileName);
                }
            }
        }

        /// <summary>
        /// Depth-first collection of every domain-member relationship below member. Each
        /// relationship whose Domain Id equals member's Id is added, followed at once by its own
        /// descendants. Example: with A→B, B→C and A→D listed in that order, calling with A gives
        /// A→B, B→C, A→D. The Contains check covers only this call's list, because each recursive
        /// call starts a new one.
        /// </summary>
        private static List<DomainMember> GetAllDescendents(Concept member, List<DomainMember> domainMemberList)
        {
            List<DomainMember> descendents = new List<DomainMember>();
            foreach (DomainMember domainMember in domainMemberList)
            {
                // Matches by Id rather than by object, so a relationship whose Domain is a
                // different Concept object with the same Id still counts.
                if (domainMember.Domain.Id.Equals(member.Id) && !descendents.Contains(domainMember))
                {
                    descendents.Add(domainMember);
                    descendents.AddRange(GetAllDescendents(domainMember.Member, domainMemberList));
                }
            }
            return descendents;
        }
	}
}
