/*
 * Keeps a list of wildcard patterns and tests strings against them, where '*' stands for any run
 * of characters and the patterns are checked with Matches. isFiltered tells whether any pattern
 * matches a string, and ApplicalFilters lists the patterns that do. AddFilter ignores null, blank
 * and duplicate patterns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CalvaRa{
    [Serializable]
    public class Filter
    {
        /// <summary>
        /// isFiltered allows this list to be null, but the other members assume it is set.
        /// </summary>
        List<string> FilterStrings;
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Filter()
        {
            this.FilterStrings = new List<string>();
        }
    
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool isFiltered(string test)
        {
            if(FilterStrings != null){
                foreach(string fl in FilterStrings){
                    if(Matches(fl,test)){
                        return true;
                    }
                }
            }
            return false;
        }
    
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<string> GetFilters()
        {
            // Returns the list itself, so a caller who changes it changes this filter.
            return FilterStrings;
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RemoveFilter(List<string> filters)
        {
            foreach(string fl in filters){
                RemoveFilter(fl);
            }
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public List<string> ApplicalFilters(string test)
        {
            List<string> applicable = new List<string>();
            foreach(string fl in FilterStrings){
                if(Matches(fl,test)){
                    applicable.Add(fl);
                }
            }
            return applicable;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void RemoveFilter(string filter)
        {
            // Removes only the first equal entry; a pattern that is not in the list is ignored.
            FilterStrings.Remove(filter);
        }
    
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddFilter(List<string> filters)
        {
            foreach(string fl in filters){
                AddFilter(fl);
            }
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddFilter(string filter)
        {
            // Duplicates are found by exact comparison; a blank pattern is rejected, but a pattern
            // with spaces around it is stored untrimmed.
            if(filter != null && filter.Trim().Length > 0 && !FilterStrings.Contains(filter)){
                FilterStrings.Add(filter);
            }
        }
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool Matches(string pat, string test){
            string[] patterns = pat.Split(new[] {'*'});
            bool end = false;
            int lastIndex = pat.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if(lastIndex < 0){
                lastIndex = 0;
            } else {
                ++lastIndex;
            }
            if(lastIndex < pat.Length){
                string endPat=pat.Substring(lastIndex,pat.Length - lastIndex);
                // Turning '*' into spaces and trimming leaves nothing when the last part is only
                // wildcards and spaces, and then no end check is made.
                endPat=endPat.Replace('*',' ');
                endPat=endPat.Trim();
                if(endPat.Length>0){
                    end=true;
                }
            }
            
            // Split always returns at least one piece, so only the prefix test decides this.
            if(patterns.Length > 0 && !test.StartsWith(patterns[0])){
                return false;
            }
            if(end && patterns.Length > 0){
                if(!test.StartsWith(patterns[0])){
                    return false;
                }
                if(!test.EndsWith(patterns[patterns.Length-1])){
                    return false;
                }
            }
            
            int TestIndex = 0;
            foreach(string patt in patterns){
                TestIndex = test.IndexOf(patt,TestIndex);
                
                if(TestIndex == -1){
                    return false;
                }
                // Moving past the found piece makes each later piece match after it, so pieces
                // cannot overlap or be found out of order.
                TestIndex += patt.Length;
            }
            
            return true;
        }
    }
}
