// Called by name from the Dashboard and Log pages: keeps the log list scrolled to its newest entry.
window.OnLogScrollBottom = () => { const log = document.getElementById("log"); if (log) log.scrollTop = log.scrollHeight; };
