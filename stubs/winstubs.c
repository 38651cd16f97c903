int winstubs_placeholder;
