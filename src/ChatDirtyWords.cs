/*
 * Loads a blocked-word list asynchronously and uses it to test or mask chat text. Init groups the
 * words by first character and sorts each group longest first. IsValidString and FilterString scan
 * the input, look up the group for the current character, and ask matchLongestSubString for the
 * longest word starting there. Until the load callback has run, the map is null and both checks
 * pass every string through unchanged.
 */
using System;
using System.Collections.Generic;

public static class ChatDirtyWords {
    /// <summary>
    /// Maps a first character to its words, longest first, so index 0 of a group holds the longest
    /// candidate.
    /// </summary>
    static Dictionary<char, List<string>> prefixWords;

    public static void Init() {
        var stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();
        // The callback builds the map only when the asset and its word array load; otherwise the
        // map stays null and filtering stays off.
        ResourceMgr.AsyncLoadWithCallback<DirtyWordsList>("DirtyWords/list", (dirtyWordsList) => {
            if (null == dirtyWordsList || dirtyWordsList.dirtyWords == null) {
                return;
            }
            prefixWords = new Dictionary<char, List<string>>(3000);
            foreach (var word in dirtyWordsList.dirtyWords) {
                // Empty entries are skipped because they have no first character to group by.
                if (word.Length > 0) {
                    var prefixChar = word[0];
                    List<string> wordGroup;
                    if (prefixWords.TryGetValue(prefixChar, out wordGroup)) {
                        wordGroup.Add(word);
                    }
                    else {
                        wordGroup = new List<string>(5);
                        wordGroup.Add(word);
                        prefixWords.Add(prefixChar, wordGroup);
                    }
                }
            }
            UnityEngine.Resources.UnloadAsset(dirtyWordsList);
            foreach (var item in prefixWords.Values) {
                // Descending length order lets the matcher treat its first hit as the longest one.
                item.Sort((a, b) => {
                    return b.Length.CompareTo(a.Length);
                });
            }
            stopWatch.Stop();
            UnityEngine.Debug.LogWarningFormat("[Boot] ChatDirtyWords.Init [{0}] ms", stopWatch.ElapsedMilliseconds);
        });
    }

    /// <summary>
    /// Returns the longest word that is a prefix of inputSubString, or an empty string. The prefix
    /// is cut again only when the word length changes, which works because the list is sorted by
    /// length. Example: with group [abc, ab] and input abx, abc has equal length but differs, then
    /// ab is shorter, so prefix ab is cut and matched. Comparison is ordinal and case-sensitive.
    /// </summary>
    static string matchLongestSubString(string inputSubString, List<string> dirtyWords) {
        string subString = null;
        var lastSubStringLen = 0;
        for (var i = 0; i < dirtyWords.Count; i++) {
            var sensitive = dirtyWords[i];
            var wordLen = sensitive.Length;
            if (wordLen == inputSubString.Length) {
                if (sensitive.Equals(inputSubString)) {
                    return sensitive;
                }
            }
            else if (wordLen < inputSubString.Length) {
                if (lastSubStringLen != wordLen) {
                    subString = inputSubString.Substring(0, wordLen);
                    lastSubStringLen = wordLen;
                }
                if (sensitive.Equals(subString)) {
                    return sensitive;
                }
            }
        }
        return string.Empty;
    }

    public static bool IsValidString(string inputString) {
        if (null == prefixWords) {
            return true;
        }
        var index = 0;
        while (index < inputString.Length) {
            var currentChar = inputString[index];
            List<string> possibleWords;
            if (prefixWords.TryGetValue(currentChar, out possibleWords)) {
                if (possibleWords.Count > 0) {
                    // The window is as long as the longest word in the group, clipped at the end
                    // of the input.
                    var tmpSubStrLen = Math.Min(possibleWords[0].Length, inputString.Length - index);
                    string tmpSubString = inputString.Substring(index, tmpSubStrLen);
                    var foundWord = matchLongestSubString(tmpSubString, possibleWords);
                    if (string.IsNullOrEmpty(foundWord)) {
                        index++;
                    }
                    else {
                        return false;
                    }
                }
            }
            else {
                index++;
            }
        }
        return true;
    }

    public static string FilterString(string inputString) {
        if (null == prefixWords) {
            return inputString;
        }
        var index = 0;
        List<string> filteredWords = null;
        while (index < inputString.Length) {
            var currentChar = inputString[index];
            List<string> possibleWords;
            if (prefixWords.TryGetValue(currentChar, out possibleWords)) {
                if (possibleWords.Count > 0) {
                    var tmpSubStrLen = Math.Min(possibleWords[0].Length, inputString.Length - index);
                    string tmpSubString = inputString.Substring(index, tmpSubStrLen);
                    var foundWord = matchLongestSubString(tmpSubString, possibleWords);
                    if (string.IsNullOrEmpty(foundWord)) {
                        index++;
                    }
                    else {
                        if (null == filteredWords) {
                            filteredWords = new List<string>(2);
                        }
                        filteredWords.Add(foundWord);
                        // Scanning resumes after the match, so words starting inside it are not
                        // looked for.
                        index += foundWord.Length;
                    }
                }
            }
            else {
                index++;
            }
        }
        if (null != filteredWords) {
            for (var i = 0; i < filteredWords.Count; i++) {
                // Every occurrence of each found word becomes two asterisks, whatever its length,
                // so a four-letter match also turns into **.
                inputString = inputString.Replace(filteredWords[i], "**");
            }
        }
        return inputString;
    }
}
