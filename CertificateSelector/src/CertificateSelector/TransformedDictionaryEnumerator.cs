/*
 * Wraps a dictionary enumerator so keys pass through unchanged, each non-null value is run through
 * the transform delegate when read, and moving or resetting goes to the wrapped enumerator.
 */
using System;
using System.Collections;

namespace CertificateSelector
{
	sealed class TransformedDictionaryEnumerator : IDictionaryEnumerator {
		private CertificateSelector.ValueTransform transform;
		private IDictionaryEnumerator inner = null;
		internal TransformedDictionaryEnumerator(IDictionaryEnumerator enumerator, ValueTransform valueTransform) {
			inner = enumerator;
			this.transform = valueTransform;
		}
		protected Object TransformValue(Object value) {
			// Null values skip the delegate and stay null.
			return value == null ? null : this.transform(value);
		}
		/// <summary>
		/// Built on each read, so Entry and Current rerun the transform every time.
		/// </summary>
		public DictionaryEntry Entry { get { return new DictionaryEntry(this.Key, this.Value); } }
		public Object Key { get { return inner.Key; } }
		public Object Value { get { return TransformValue(inner.Value); } }
		public bool MoveNext() { return inner.MoveNext(); }
		public void Reset() { inner.Reset(); }
		public Object Current { get { return this.Entry; } }
	}
}
